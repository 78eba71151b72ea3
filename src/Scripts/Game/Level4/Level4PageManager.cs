/*
 * Sets up and starts the Level4 scene. Awake registers the singleton and merges the preload
 * assets. After loading, the game starts either at once or when the scene lock view is removed.
 * Unlock events go to whichever step is current.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level4PageManager : BasePageManager
{
    public static Level4PageManager Instance;
    public Level4UIController uiController;
    public Level4GameController gameController;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;

        // Any preload list set in the inspector is kept, because preloadDynamicAsset may be null,
        // and the game controller's assets are appended after it.
        List<DynamicAsset> assets = new List<DynamicAsset>();
        if (preloadDynamicAsset != null)
            assets.AddRange(preloadDynamicAsset);
        assets.AddRange(gameController.GetInitedDynamicAssets());
        preloadDynamicAsset = assets.ToArray();
    }

    protected override void Init()
    {
        gameController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("food1.0_core_rainbowdonuts", false);

        // The game starts at once when there is no sceneId or when GetLockedById returns true;
        // otherwise PlayGame is deferred until the lock view's removed callback fires.
        if (string.IsNullOrEmpty(sceneId) || GameManager.GetLockedById(LockType.Foods, sceneId))
        {
            PlayGame();
        }
        else
        {
            var control = uiController.ShowSceneLock(sceneId);
            control.removed = PlayGame;
        }
    }

    public override void PlayGame()
    {
        base.PlayGame();

        // The coroutine runs on uiController, so it is tied to that object's lifetime, while
        // NextStep starts the first step.
        uiController.StartCoroutine(uiController.ShowUIAnim());
        gameController.NextStep();

        GameManager.EnterFoodRecord();
    }

    protected override void OnUnlockLevels()
    {
        // Both unlock handlers do nothing when no step is active yet.
        if (gameController.currentStep)
        {
            gameController.currentStep.OnUnlockLevels();
        }
    }

    protected override void OnUnlockContents()
    {
        if (gameController.currentStep)
        {
            gameController.currentStep.OnUnlockContents();
        }
    }
}
