/*
 * Runs the donut's entrance for one game step. Init turns off the donut's collider and loads the
 * child dynamic assets. Show starts ShowAnim, which jumps bg2 into place, then slides and settles
 * the donut. It then shows the decoration bar and only then turns the donut's collider back on, so
 * the donut takes no collider hits while it is still moving. Clear slides the decoration bar down
 * and hides it before reporting back.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Core;

public class Level5Step11 : BaseStep
{
    [Space]
    public ParticleSystem completeParticle;

    public Transform bg2;
    public Transform donut;

    public override void Init(System.Action onInited)
    {
        donut.GetComponent<Collider2D>().enabled = false;
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
    }

    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }

    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.Play();
        }
        uiController.ShowNextButton();
        if (onComplete != null) onComplete();
    }

    public override void Clear(System.Action onCleared)
    {
        base.Clear(onCleared);
        // The bar waits 0.4 s, then drops to Y -254 over 0.6 s. onCleared is called only after the
        // bar is hidden.
        decoraBar.DOAnchorPosY(-254f, 0.6f).SetDelay(0.4f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            decoraBar.gameObject.SetActive(false);
            if (onCleared != null) onCleared();
        });
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1, 0.1f);
        yield return bg2.DOLocalJump(Vector3.zero, 5f, 1, 1.5f).WaitForCompletion();
        donut.localScale = Vector3.one * 1.1f;
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        yield return donut.DOLocalMoveX(0f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();
        donut.DOScale(1f, 0.3f).SetEase(Ease.InOutSine);
        yield return donut.DOLocalMoveY(2f, 0.3f).SetEase(Ease.InOutSine).WaitForCompletion();

        ShowDecoraBar();
        donut.GetComponent<Collider2D>().enabled = true;
    }

    public override void ShowDecoraBar()
    {
        base.ShowDecoraBar();
        gameController.clickTip.SetLocalPosY(1.5f);
    }
}
