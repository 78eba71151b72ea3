/*
 * Drops the shaped food chosen earlier into the bowl. The food slides in and pulses; pressing it
 * tips it into the bowl, fades in its coated version, then brings it to the center at full scale.
 * Sprite paths come from Level2GameController's selected shape name, so the game controller must
 * be that type. The collider stays off until the slide-in ends and goes off again on press, so one
 * press starts StartDrop once.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Level2Step8 : BaseStep
{
  [Space]
  public Transform bowl;
  public Transform food;
  public GameObject bling;

  public ParticleSystem completeParticle;

  public override void Init(System.Action onInited)
  {
    // The URL is set before DynamicAsset.Init runs over the children.
    food.GetComponent<DynamicAsset>().url = "Level2/9/" + (gameController as Level2GameController).selectedShapeName + ".png";

    DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited, null);

    food.GetComponent<Collider2D>().enabled = false;
  }

  public override void Show()
  {
    AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.1f);

    food.DOLocalMoveX(1.54f, 0.7f).SetDelay(0.1f).SetEase(Ease.OutCubic).OnComplete(() =>
    {
      food.GetComponent<Collider2D>().enabled = true;

      food.transform.DOScale(food.localScale * 0.9f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

      gameController.ShowDragTip(new Vector3[]{
            food.position,
            bowl.position,
        }, 1.5f);
    });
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

    if (onCleared != null)
    {
      onCleared();
    }
  }

  /// <summary>
  /// Kills the pulse loop first so it doesn't fight the scale to 0.6.
  /// </summary>
  public void OnMouseDownFood()
  {
    food.GetComponent<Collider2D>().enabled = false;
    gameController.dragTip.gameObject.SetActive(false);
    food.transform.DOKill(false);
    food.transform.DOScale(0.6f, 0.2f);
    StartCoroutine(StartDrop());
  }

  IEnumerator StartDrop()
  {
    // Target is just above the bowl, with Z -0.9 so the food draws in front of it.
    Vector3 targetPos = bowl.position + Vector3.up * 0.4f;
    targetPos.z = -0.9f;

    food.DOLocalRotate(new Vector3(0, 0, 37), 0.5f).SetEase(Ease.InCubic);
    yield return food.DOMove(targetPos, 0.5f).SetEase(Ease.InCubic).WaitForCompletion();

    // The first child is the coated overlay; it starts transparent, gets its URL here and fades in
    // over 0.2 s.
    SpriteRenderer sr = food.GetChild(0).GetComponent<SpriteRenderer>();
    sr.color = new Color(1, 1, 1, 0);
    sr.gameObject.SetActive(true);
    sr.GetComponent<DynamicAsset>().url = "Level2/9/" + (gameController as Level2GameController).selectedShapeName + "_mix.png";

    bling.SetActive(true);

    yield return new WaitForSeconds(0.1f);

    AudioManager.Instance.PlaySoundEffect("Sounds/liquid hit");


    yield return sr.DOFade(1, 0.2f).WaitForCompletion();
    yield return new WaitForSeconds(0.5f);

    food.DOLocalRotate(Vector3.zero, 0.5f);

    yield return food.DOMoveY(1, 0.5f).WaitForCompletion();
    // The food lifts to world Y 1, then the bowl leaves to local X 7 and is hidden. The food then
    // centers and scales back to 1 before Complete.
    yield return bowl.DOLocalMoveX(7, 0.6f).SetEase(Ease.InCubic).SetDelay(0.1f).WaitForCompletion();
    bowl.gameObject.SetActive(false);

    food.DOMove(Vector3.zero, 0.5f).SetEase(Ease.InOutSine);
    yield return food.DOScale(1, 0.5f).WaitForCompletion();

    Complete();
    AudioManager.Instance.PlaySoundEffect("CommVO/Good job");
  }
}
