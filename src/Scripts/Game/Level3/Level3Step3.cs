/*
 * Runs the pouring step: the player drags the mixing bowl tool onto each small bowl in turn to
 * pour mixture into it. Awake parks the tool and the small bowls off to the side, and ShowAnim
 * slides them in before enabling input. Hovering over a bowl starts StartDrop, which pours and
 * then increments m_dropTime. The tool's return handler uses that count to either re-arm the tool
 * or, after five pours, lock it and call Complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

public class Level3Step3 : BaseStep
{
    [Space]
    public ParticleSystem completeParticle;
    public ParticleSystem smallParticle;
    public SpriteDrag mixedBowlDragerTool;
    public Transform smallBowlContainer;

    /// <summary>
    /// Number of finished pours; the return handler in ShowAnim compares it to 5, and StartDrop
    /// uses it to shrink the mixture in the tool.
    /// </summary>
    private int m_dropTime;

    protected override void Awake()
    {
        base.Awake();

        mixedBowlDragerTool.enabled = false;

        // Shifting each bowl 7.5 units right is undone by ShowAnim, which tweens each bowl 7.5
        // units left back to its authored spot.
        foreach(Transform child in smallBowlContainer){
            child.SetLocalPosX(child.localPosition.x + 7.5f);
        }
    }

    public override void Init(System.Action onInited)
    {
        // Bowls stay unhittable until the intro animation ends, so a pour cannot start while they
        // are still sliding in.
        foreach (Transform child in smallBowlContainer)
        {
            child.GetComponent<Collider2D>().enabled = false;
        }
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

        uiController.ShowNextButton(1f);

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public override void Clear(System.Action onCleared)
    {
        base.Clear(onCleared);

        mixedBowlDragerTool.enabled = false;
        // The tool is disabled before sliding out so it cannot be grabbed mid-exit; onCleared
        // waits for the 0.6 s slide to finish.
        mixedBowlDragerTool.transform.DOLocalMoveX(6f, 0.6f)
        .SetEase(Ease.InCubic)
        .OnComplete(() => {
            onCleared();
        });
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        yield return mixedBowlDragerTool.transform.DOLocalMoveX(0f, 0.7f)
        .SetEase(Ease.OutCubic)
        .WaitForCompletion();

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        foreach (Transform child in smallBowlContainer)
        {
            child.DOLocalMoveX(child.localPosition.x - 7.5f, 0.7f)
            .SetEase(Ease.OutCubic);

            // The 0.2 s wait inside the loop staggers the bowls, so each starts sliding 0.2 s
            // after the previous one.
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.6f);

        AudioManager.Instance.PlaySoundEffect("VO/Slowly pour the donut");

        foreach (Transform child in smallBowlContainer)
        {
            child.GetComponent<Collider2D>().enabled = true;
        }

        // Counting starts at zero, so the return after the fifth pour finds m_dropTime at 5 and
        // completes the step. Earlier returns re-arm the tool. Complete kills the tool's and
        // target's tweens so none keep running.
        mixedBowlDragerTool.OnTweenBackAction += delegate (SpriteDrag obj)
        {
            if (m_dropTime < 5)
            {
                EnableDropTool();
            }
            else
            {
                mixedBowlDragerTool.transform.DOKill();
                mixedBowlDragerTool.enabled = false;
                mixedBowlDragerTool.GetComponent<Collider2D>().enabled = false;
                mixedBowlDragerTool.dragTarget.DOKill();
                Complete();
            }
        };
        
        EnableDropTool();
    }

    void EnableDropTool()
    {
        // The drag hint starts at the tool's current position and points downward, toward the
        // bowls.
        gameController.ShowDragTip(new Vector3[] { mixedBowlDragerTool.transform.position, -Vector3.up }, 1.5f, LoopType.Restart);

        mixedBowlDragerTool.enabled = true;
        mixedBowlDragerTool.GetComponent<Collider2D>().enabled = true;

        // Killing the old loop before resetting scale to 0.5 keeps repeated calls from stacking
        // yoyo tweens. The pulse is 0.5 to 0.55.
        mixedBowlDragerTool.dragTarget.DOKill();
        mixedBowlDragerTool.dragTarget.localScale = Vector3.one * 0.5f;
        mixedBowlDragerTool.dragTarget.transform.DOScale(mixedBowlDragerTool.dragTarget.localScale.x * 1.1f, 0.7f).SetLoops(-1, LoopType.Yoyo);
    }

    public void OnHoverSmallBowl(SpriteCollisionTriggerTool tool)
    {
        // Dragging is switched off so the player cannot move the tool while it pours.
        tool.drag.enabled = false;
        StartCoroutine(StartDrop(tool.hoverCollider2D.transform));
        // Only the bowl's Collider2D component is destroyed, not the bowl, so the same bowl cannot
        // trigger a second pour.
        GameObject.Destroy(tool.hoverCollider2D);
    }

    IEnumerator StartDrop(Transform smallBowl)
    {
        // The tool is placed 0.4 right of and 1.7 above the bowl, keeping its own z so its draw
        // depth is unchanged.
        Vector3 targetPos = smallBowl.position + new Vector3(0.4f, 1.7f, 0f);
        targetPos.z = mixedBowlDragerTool.transform.position.z;
        yield return mixedBowlDragerTool.transform.DOMove(targetPos, 0.6f).SetEase(Ease.OutCubic).WaitForCompletion();
        yield return mixedBowlDragerTool.transform.DOLocalRotate(new Vector3(0f, 0f, 60f), 0.6f).SetEase(Ease.OutCubic).WaitForCompletion();

        Transform water = mixedBowlDragerTool.transform.Find("water");
        water.SetLocalScaleY(0);
        water.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.1f);

        AudioManager.Instance.PlayMusic("Sounds/Pouring sauce");
        
        yield return water.DOScaleY(1f, 0.3f).WaitForCompletion();

        Transform bowMix = mixedBowlDragerTool.transform.Find("Mix7");
        // Shrinks the mixture left in the tool by pour count. The first pour (count 0) targets
        // scale 1.0 and the fifth (count 4) targets 0.6. It also sinks 0.1 units per pour.
        bowMix.DOScale((10 - m_dropTime) / 10f, 2.5f);
        bowMix.DOLocalMoveY(bowMix.localPosition.y - 0.1f, 2.5f);

        Transform smallBowlMix = smallBowl.Find("Mix");
        yield return smallBowlMix.DOScale(0.7f, 2.5f).WaitForCompletion();

        yield return water.DOScaleY(0, 0.3f).WaitForCompletion();
        water.gameObject.SetActive(false);

        smallParticle.transform.position = smallBowl.position;
        smallParticle.Play();

        AudioManager.Instance.StopMusicByPath("Sounds/Pouring sauce");

        yield return mixedBowlDragerTool.transform.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.5f).SetEase(Ease.OutCubic).WaitForCompletion();
        
        // Incremented before BackPosition so that, if the return raises OnTweenBackAction, the
        // handler sees this pour counted.
        m_dropTime += 1;

        mixedBowlDragerTool.enabled = true;
        mixedBowlDragerTool.BackPosition();

        GameManager.PlayRandomSound(
            "VO/Wow you are very talented",
            "CommVO/Great",
            "CommVO/Nice",
            "CommVO/Fabulous",
            "Sounds/Oh yeah",
            "Sounds/Yo Ho",
            "Sounds/Emmmmm~~~ I know what I want",
            "Sounds/Uh-huh",
            "Sounds/Ah ha",
            "CommVO/Good"
        );
    }
}
