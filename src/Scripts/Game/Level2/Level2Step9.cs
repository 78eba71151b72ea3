/*
 * Sets up decorating the finished food. Both the plain and coated sprite paths come from the
 * selected shape, touching turns on in Show and the decoration bar appears 0.1 s later. Clear
 * slides the bar down to anchored Y -254 and hides it before calling onCleared.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Level2Step9 : BaseStep
{
  [Space]
  public Transform food;
  public ParticleSystem completeParticle;

  public override void Init(System.Action onInited)
  {
    food.GetComponent<DynamicAsset>().url = "Level2/9/" + (gameController as Level2GameController).selectedShapeName + ".png";
    string url = "Level2/9/" + (gameController as Level2GameController).selectedShapeName + "_mix.png";
    food.GetChild(0).GetComponent<DynamicAsset>().url = url;

    DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited, null);
  }

  public override void Show()
  {
    food.GetComponentInChildren<SpriteTouch>().enabled = true;

    // Adding the PolygonCollider2D now lets Unity shape it from the child's current sprite.
    food.GetChild(0).gameObject.AddComponent<PolygonCollider2D>();

    Invoke("ShowDecoraBar", 0.1f);
  }

  public override void Complete()
  {
    if (completeParticle)
    {
      completeParticle.Play();
    }

    uiController.ShowNextButton();

    if (onComplete != null)
    {
      onComplete();
    }
  }

  public override void Clear(System.Action onCleared)
  {
    base.Clear(onCleared);

    decoraBar.DOAnchorPosY(-254, 0.6f).SetEase(Ease.InCubic).OnComplete(() =>
    {
      decoraBar.gameObject.SetActive(false);

      if (onCleared != null)
      {
        onCleared();
      }
    });
  }

  public override void ShowDecoraBar()
  {
    base.ShowDecoraBar();
    // Moves the click hint to local X 0.2 after the base bar is shown.
    gameController.clickTip.SetLocalPosX(0.2f);
  }
}
