/*
 * Sets up and starts the Level1 scene. Awake registers the singleton and appends the game
 * controller's dynamic assets to the preload list. When loading ends, the module is entered and
 * play begins either at once or after a lock screen is dismissed. PlayGame starts the UI intro and
 * advances the game controller to its first step. Unlock notifications go to whichever step is
 * current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Level1PageManager : BasePageManager
{
    public static Level1PageManager Instance;
    public Level1UIController uiController;
    public Level1GameController gameController;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        // Inspector-assigned preload assets stay first, and the game controller's assets follow; a
        // null array is treated as empty.
        List<DynamicAsset> list = new List<DynamicAsset>();
        if (preloadDynamicAsset != null)
        {
            list.AddRange(preloadDynamicAsset);
        }
        list.AddRange(gameController.GetInitedDynamicAssets());
        preloadDynamicAsset = list.ToArray();
    }

    protected override void Init()
    {
        gameController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("food1.0_core_donuticecreamsandwich", false);

        // With no sceneId, or when GetLockedById returns true for it, play starts now; otherwise
        // PlayGame waits for the lock UI's removed callback.
        if (string.IsNullOrEmpty(sceneId) || GameManager.GetLockedById(LockType.Foods, sceneId))
        {
            PlayGame();
        }
        else
        {
            var lockUI = uiController.ShowSceneLock(sceneId);
            lockUI.removed = PlayGame;
        }
    }

    public override void PlayGame()
    {
        base.PlayGame();
        uiController.StartCoroutine(uiController.ShowUIAnim());
        gameController.NextStep();
        GameManager.EnterFoodRecord();
    }

    protected override void OnUnlockLevels()
    {
        // currentStep may be unset before the first NextStep, so the forward is skipped then.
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
