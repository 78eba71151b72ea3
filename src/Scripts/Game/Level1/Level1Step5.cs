/*
 * Runs a step in which the player picks one shape and then drags it onto each outline under lines.
 * Init hides every shape and line, Show pops the shapes in and turns on their colliders, and a
 * click caught in Update starts SelectedShape. SelectedShape hides the other shapes, lifts the
 * chosen one, reveals the outlines and hooks up drag callbacks. OnShapeHoverLine snaps the shape
 * onto an outline and sends it back. The tween-back handler counts these placements in
 * m_ShapeTime, and the fourth one calls Complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Level1Step5 : BaseStep
{
    [Space]
    public Transform lines;
    [Space]
    public Transform shapes;

    public ParticleSystem completeParticle;

    /// <summary>
    /// Once a shape is set here it stays set, so Update ignores every later click.
    /// </summary>
    private GameObject m_selected;
    /// <summary>
    /// Counts tween-backs that follow a placement; it is never reset, and at 4 the step completes.
    /// </summary>
    private int m_ShapeTime;

    public override void Init(System.Action onInited)
    {
        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);

        foreach (Transform trans in shapes)
        {
            trans.localScale = Vector3.zero;
            // Shapes start undraggable and unclickable; Show turns the colliders on, and
            // SpriteDrag is only turned on for the selected shape.
            trans.GetComponent<SpriteDrag>().enabled = false;
            trans.GetComponent<Collider2D>().enabled = false;
            trans.GetComponent<SpriteCollisionTriggerTool>().tips = gameController.dragTip;
        }
        foreach (Transform trans in lines)
        {
            trans.localScale = Vector3.zero;
        }
    }

    public override void Show()
    {
        StartCoroutine(ShowAnim());
    }
    private IEnumerator ShowAnim()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Cookie cutter", 1f, 0.4f);
        foreach (Transform child in shapes)
        {
            // Each shape waits 0.2s, then scales up over 0.75s, and the next starts 0.1s later, so
            // the pop-ins overlap.
            child.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            child.DOScale(1, 0.75f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);
        }
        // Gives the last pop-in time to mostly finish before shapes become clickable.
        yield return new WaitForSeconds(0.7f);

        foreach (Transform child in shapes)
        {
            child.GetComponent<Collider2D>().enabled = true;
            // Endless pulse between scale 1 and 1.1; SelectedShape stops it with DOKill.
            child.DOScale(child.localScale * 1.1f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }
        gameController.clickTip.gameObject.SetActive(true);

        AudioManager.Instance.PlaySoundEffect("VO/See all those lovely donut molds", 1f, 0f);
    }

    void Update()
    {
        if (m_selected == null && Input.GetMouseButtonDown(0) && !InputUtil.CheckMouseOnUI())
        {
            var hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            // Only direct children of shapes count, so a hit on a line or other collider is
            // ignored.
            if (hit && hit.transform.parent == shapes)
            {
                m_selected = hit.gameObject;
                foreach (var tool in m_selected.GetComponentsInChildren<BaseTool>(true))
                {
                    // If any tool under the shape reports true, the selection is undone and the
                    // click has no effect, so another click can retry.
                    if (tool.CheckLockedAndShowStore())
                    {
                        m_selected = null;
                        return;
                    }
                }
                gameController.clickTip.gameObject.SetActive(false);

                AudioManager.Instance.PlaySoundEffect("Sounds/Cookie cutter");
                GameManager.PlayRandomSound(new string[] {
                    "CommVO/GreatChoice", "CommVO/Great", "CommVO/Nice",
                    "CommVO/Yummy", "CommVO/Delicious", "Sounds/Oh yeah",
                    "Sounds/Yo Ho", "Sounds/Emmmmm~~~ I know what I want",
                    "Sounds/Uh-huh", "Sounds/Ah ha", "CommVO/Beautiful", "CommVO/Fabulous", "CommVO/Good",
                });

                StartCoroutine(SelectedShape());
            }
        }
    }
    public override void Complete()
    {
        // The name is stored only for these two controller types; any other controller gets
        // nothing.
        if (gameController is Level1GameController)
            (gameController as Level1GameController).selectedShapeName = m_selected.name;
        else if (gameController is Level2GameController)
            (gameController as Level2GameController).selectedShapeName = m_selected.name;

        if (completeParticle)
            completeParticle.Play();

        m_selected.transform.DOLocalMoveX(6f, 0.6f)
            .SetEase(Ease.InCubic);

        uiController.ShowNextButton(1);

        if (onComplete != null)
            onComplete();
    }
    public override void Clear(System.Action onCleard)
    {
        base.Clear(onCleard);
        // The table slides out after the base clear, and onCleard runs only when that tween ends.
        transform.Find("table").DOLocalMoveX(8, 0.75f)
            .SetDelay(0.5f)
            .SetEase(Ease.InBack)
            .OnComplete(() =>
            {
                onCleard();
            });
    }

    IEnumerator SelectedShape()
    {
        foreach (Transform trans in shapes)
        {
            // Stops the idle pulse first so the hide and selection tweens don't fight it.
            trans.DOKill();
            trans.GetComponent<SpriteDrag>().enabled = false;
            if (trans.gameObject != m_selected)
                HideGameObject(trans);
        }

        m_selected.transform.DOKill();
        m_selected.transform.position = m_selected.transform.position - Vector3.forward * 0.01f;

        var seq = DOTween.Sequence();
        // Squashes to 0.4 and back to 1 over 0.8s in total, which the 1s wait below covers.
        seq.Append(m_selected.transform.DOScale(0.4f, 0.4f));
        seq.Append(m_selected.transform.DOScale(1f, 0.4f));
        seq.Play();

        yield return new WaitForSeconds(1f);

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");

        // Keeps the shape's current z while moving it to the top centre.
        yield return m_selected.transform.DOMove(new Vector3(0, 3.59f, m_selected.transform.position.z), 1f)
            .SetEase(Ease.InOutSine).WaitForCompletion();

        yield return new WaitForSeconds(0.2f);

        foreach (Transform child in lines)
        {
            // Outline art follows the chosen shape, e.g. a shape named "star" loads
            // "Level1/5/star_line.png".
            child.GetComponent<DynamicAsset>().url = "Level1/5/" + m_selected.name + "_line.png";
            child.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            child.DOScale(1, 0.75f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);
        }

        m_selected.transform.DOScale(m_selected.transform.localScale * 1.05f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

        gameController.ShowDragTip(new Vector3[] { m_selected.transform.position, Vector3.up * 0.5f });

        var sd = m_selected.GetComponent<SpriteDrag>();
        sd.enabled = true;
        // Handlers are added once, because SelectedShape only starts while nothing is selected.
        sd.OnBeginDragAction += OnShapeBeginDrag;
        sd.OnEndDragAction += OnShapeEndDrag;
        sd.OnTweenBackAction += (SpriteDrag obj) => {
            var col = obj.GetComponent<Collider2D>();
            // The collider is off only after OnShapeHoverLine, so a plain drop that tweens back is
            // not counted.
            if (col.enabled == false)
            {
                m_ShapeTime++;
                // On the fourth placement the collider stays off and the pulse isn't restarted.
                if (m_ShapeTime == 4)
                {
                    Complete();
                    return;
                }
                // Re-arms the shape for the next outline.
                col.enabled = true;
                m_selected.transform.DOScale(m_selected.transform.localScale * 1.05f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
                gameController.ShowDragTip(new Vector3[] { m_selected.transform.position, Vector3.up * 0.5f });
            }
        };
    }

    void HideGameObject(Transform obj)
    {
        obj.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() =>
        {
            obj.gameObject.SetActive(false);
        });
    }
    void OnShapeBeginDrag(SpriteDrag drager)
    {
        foreach (Transform trans in lines)
        {
            // Skips inactive lines and any line without a Collider2D, such as one whose collider
            // OnShapeHoverLine destroyed, so filled outlines stop blinking.
            if (trans.gameObject.activeSelf && trans.GetComponent<Collider2D>() != null)
            {
                var sr = trans.GetComponent<SpriteRenderer>();
                sr.DOKill();
                sr.DOFade(0.5f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
            }
        }
    }
    void OnShapeEndDrag(SpriteDrag drager)
    {
        foreach (Transform trans in lines)
        {
            if (trans.gameObject.activeSelf && trans.GetComponent<Collider2D>() != null)
            {
                var sr = trans.GetComponent<SpriteRenderer>();
                sr.DOKill();
                // Kills the blink and restores full opacity.
                sr.DOFade(1f, 0.4f);
            }
        }
    }

    public void OnShapeHoverLine()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Cookie cutter", 1f, 0.2f);
        // Null is fine because OnShapeEndDrag never reads its argument.
        OnShapeEndDrag(null);

        SpriteDrag drager = m_selected.GetComponent<SpriteDrag>();
        drager.enabled = false;
        // The disabled collider both blocks dragging during the snap and marks this return as a
        // placement for the tween-back handler.
        drager.GetComponent<Collider2D>().enabled = false;

        Collider2D col = drager.GetComponent<SpriteCollisionTriggerTool>().hoverCollider2D;

        Vector3 newPos = col.transform.position;
        // Takes the outline's x and y but keeps the shape's own z.
        newPos.z = drager.dragTarget.position.z;

        drager.dragTarget.DOKill();

        drager.dragTarget.DOScale(1f, 0.4f);
        drager.dragTarget.DOMove(newPos, 0.4f)
            .OnComplete(() => {
                // Swaps the outline to the filled art, e.g. "Level1/5/star.png".
                col.GetComponent<DynamicAsset>().url = "Level1/5/" + m_selected.name + ".png";
                GameManager.PlayRandomSound(new string[] {
                    "CommVO/Good", "CommVO/Great", "CommVO/Nice", "Sounds/Oh yeah",
                    "Sounds/Yo Ho", "Sounds/Uh-huh",
                    "Sounds/Ah ha", "CommVO/Fabulous",
                });

                // Without its collider, this outline can't be hovered again.
                Destroy(col);
                drager.dragTarget.DOScale(1.1f, 0.3f)
                    .SetEase(Ease.InCubic)
                    .SetDelay(0.2f)
                    .OnComplete(() =>
                    {
                        drager.enabled = true;
                        // Sending the shape back fires OnTweenBackAction, which counts this
                        // placement.
                        drager.BackPosition();
                    });
            });
    }
}
