/*
 * Boots level 5. Awake publishes the static Instance and appends the game controller's dynamic
 * assets to the preload list. Once loading is removed, play starts either at once or when a scene
 * lock panel is removed, and unlock notifications are forwarded to the current step.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;

public class Level5PageManager : BasePageManager
{
    public static Level5PageManager Instance;

    public Level5UIController uiController;
    public Level5GameController gameController;

    protected override void Awake()
    {
        base.Awake();

        Instance = this;

        var assets = new List<DynamicAsset>();
        // A null preload list is treated as empty, so in that case only the controller's assets
        // are preloaded.
        if (preloadDynamicAsset != null)
        {
            assets.AddRange(preloadDynamicAsset);
        }
        assets.AddRange(gameController.GetInitedDynamicAssets());
        preloadDynamicAsset = assets.ToArray();
    }

    protected override void Init()
    {
        gameController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("food1.0_core_giantdonutcake", false);

        // Play starts at once when there is no sceneId or when GetLockedById returns true.
        // Otherwise, PlayGame waits for the lock panel's removed callback.
        if (string.IsNullOrEmpty(sceneId) || GameManager.GetLockedById(LockType.Foods, sceneId))
        {
            PlayGame();
        }
        else
        {
            var sceneLocked = uiController.ShowSceneLock(sceneId);
            sceneLocked.removed = PlayGame;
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
        // With no current step, the notification is dropped.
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
