/*
 * Runs a cutting step in which the player drags a knife along a guide path to split the selected
 * shape into an upper and a lower half. Init loads the halves and wires the knife's drag events.
 * Show aligns the path to the knife, copies its world points into m_KnifePath and only then
 * enables the knife. The drag handler completes the step once the knife reaches the path's second
 * point.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class Level1Step7 : BaseStep
{
    [Space]
    public Transform container;
    public DynamicAsset up;
    public DynamicAsset down;
    public SpriteDrag knife;
    public PathCollect knifePath;
    /// <summary>
    /// World-space copy of knifePath, set in Show; index 0 is where the knife parks and index 1 is
    /// the end of the cut, so the path needs at least two points.
    /// </summary>
    private Vector3[] m_KnifePath;

    public SpriteRenderer line;
    public ParticleSystem completeParticle;

    public override void Init(Action onInited)
    {
        if (gameController is Level1GameController)
        {
            up.url = "Level1/7/" + (gameController as Level1GameController).selectedShapeName + "_up.png";
            down.url = "Level1/7/" + (gameController as Level1GameController).selectedShapeName + "_down.png";
        }
        else if (gameController is Level2GameController)
        {
            up.url = "Level1/7/" + (gameController as Level2GameController).selectedShapeName + "_up.png";
            down.url = "Level1/7/" + (gameController as Level2GameController).selectedShapeName + "_down.png";
        }

        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);

        // The knife stays disabled until Show's slide-in finishes, so m_KnifePath is always set
        // before the drag handler reads it.
        container.SetLocalPosX(6);
        knife.transform.SetLocalPosX(5.6f);
        knife.enabled = false;
        knife.OnBeginDragAction += (obj) =>
        {
            gameController.dragTip.gameObject.SetActive(false);
            AudioManager.Instance.PlayMusic("Sounds/Rubbing", 1f, true);
        };
        knife.OnEndDragAction += (obj) =>
        {
            AudioManager.Instance.StopMusicByPath("Sounds/Rubbing");
        };
        knife.OnDragAction += (obj) =>
        {
            // Checked on every drag update; within 0.02 units of the end point, the upper half
            // tips away and Complete runs.
            if (Vector2.Distance(knife.dragTarget.position, m_KnifePath[1]) < 0.02f)
            {
                knife.enabled = false;
                line.gameObject.SetActive(false);

                up.transform.DOLocalRotate(new Vector3(0, 0, -20), 0.2f).SetEase(Ease.InCubic);
                up.transform.DOLocalMove(new Vector3(1.1f, -0.8f, -1f), 0.2f).SetEase(Ease.InCubic).OnComplete(() =>
                {
                    AudioManager.Instance.StopMusicByPath("Sounds/Rubbing");
                    Complete();
                });
            }
        };
    }

    public override void Show()
    {
        // Moves the path to the knife's height so that the path points line up with the knife's
        // travel.
        knifePath.transform.SetPosY(knife.transform.position.y);
        m_KnifePath = knifePath.worldPath;

        container.DOLocalMoveX(0f, 0.7f).SetEase(Ease.OutCubic);

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        knife.transform.DOLocalMoveX(m_KnifePath[0].x, 0.7f).SetDelay(0.5f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            knife.enabled = true;

            knife.transform.DOScale(knife.transform.localScale * 1.1f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
            gameController.ShowDragTip(m_KnifePath, 1.5f);


            line.gameObject.SetActive(true);
            line.DOFade(0.2f, 0.6f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        });
    }

    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.Play();
        }

        AudioManager.Instance.PlaySoundEffect("CommVO/WellDone");
        knife.transform.SetPosZ(-2f);
        // The lift and the slide-off play one after the other; onComplete runs after both, about
        // 1.5 s later (0.2 + 0.6 + 0.7).
        Sequence seq = DOTween.Sequence();
        seq.Append(knife.transform.DOLocalMoveY(knife.transform.localPosition.y + 1f, 0.6f).SetDelay(0.2f).SetEase(Ease.OutCubic));
        seq.Append(knife.transform.DOLocalMoveX(6, 0.7f).SetEase(Ease.OutCubic));
        seq.AppendCallback(() =>
        {
            uiController.ShowNextButton(1f);
            if (onComplete != null)
                onComplete();
        });
        seq.Play();
    }

    public override void Clear(Action onCleared)
    {
        base.Clear(onCleared);
        // Only the upper half is tweened off, and onCleared waits about 1 s for it.
        up.transform.DOMoveX(6f, 0.6f).SetDelay(0.4f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            if (onCleared != null) onCleared();
        });
    }
}
