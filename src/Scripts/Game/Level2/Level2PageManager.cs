/*
 * Runs the Level 2 page: Awake registers a static instance and merges the game controller's
 * dynamic assets into the preload list, and Init hands setup to the game controller. Once loading
 * is removed, a module is entered and PlayGame starts either at once or after the scene lock
 * panel's removed callback fires. Unlock events go to the game controller's current step, if one
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class Level2PageManager : BasePageManager
{
    public static Level2PageManager Instance;

    public Level2UIController uiController;
    public Level2GameController gameController;

    protected override void Awake()
    {
        base.Awake();

        Instance = this;

        // Existing preload entries stay first and the controller's are appended. A null array is
        // treated as empty.
        List<DynamicAsset> initedList = new List<DynamicAsset>();
        if (preloadDynamicAsset != null)
        {
            initedList.AddRange(preloadDynamicAsset);
        }
        initedList.AddRange(gameController.GetInitedDynamicAssets());

        preloadDynamicAsset = initedList.ToArray();
    }

    protected override void Init()
    {
        gameController.Init();
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("food1.0_core_galaxydonuts", false);
        if (string.IsNullOrEmpty(sceneId) || GameManager.GetLockedById(LockType.Foods, sceneId))
        {
            PlayGame();
        }
        else
        {
            // Play is deferred until this lock panel is removed.
            ScenLockedController sceneLocked = uiController.ShowSceneLock(sceneId);
            sceneLocked.removed = PlayGame;
        }
    }

    public override void PlayGame()
    {
        base.PlayGame();

        // The coroutine runs on the UI controller, so it stops if that component is disabled or
        // destroyed.
        uiController.StartCoroutine(uiController.ShowUIAnim());

        gameController.NextStep();
        
        GameManager.EnterFoodRecord();
    }

    protected override void OnUnlockLevels()
    {
        // Unity's bool check is false both for null and for a destroyed step.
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
