/*
 * Sets up the Level 3 page as a singleton and adds the game controller's dynamic assets to the
 * preload list. Play starts once loading ends, either at once or after a scene lock panel is
 * removed. Unlock events go to the current step if there is one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Level3PageManager : BasePageManager
{
  public static Level3PageManager Instance;
  public Level3UIController uiController;
  public Level3GameController gameController;

  protected override void Awake()
  {
    base.Awake();
    Instance = this;

    List<DynamicAsset> dynamicAssets = new List<DynamicAsset>();
    if (preloadDynamicAsset != null)
    {
      dynamicAssets.AddRange(preloadDynamicAsset);
    }
    dynamicAssets.AddRange(gameController.GetInitedDynamicAssets());

    // Existing preload entries come first, then the controller's; a null list is treated as empty.
    preloadDynamicAsset = dynamicAssets.ToArray();
  }

  protected override void Init()
  {
    gameController.Init();
  }

  protected override void OnLoadingRemoved()
  {
    ModuleManager.Instance.EnterModule("food1.0_core_glitterdonuts");

    // Plays at once when there is no scene id or GetLockedById returns true; otherwise PlayGame
    // waits for the lock panel's removed callback.
    if (string.IsNullOrEmpty(sceneId) || GameManager.GetLockedById(LockType.Foods, sceneId))
    {
      PlayGame();
    }
    else
    {
      var controller = uiController.ShowSceneLock(sceneId);
      controller.removed = PlayGame;
    }
  }

  public override void PlayGame()
  {
    base.PlayGame();
    uiController.StartCoroutine(uiController.ShowUIAnim());

    // The UI animation coroutine is started before NextStep begins the first step.
    gameController.NextStep();

    GameManager.EnterFoodRecord();
  }

  protected override void OnUnlockLevels()
  {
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
