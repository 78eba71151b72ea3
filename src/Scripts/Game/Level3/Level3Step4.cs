/*
 * Runs the dyeing step: the player drags colour bottles from a UI list onto five small bowls. Each
 * drop pours two dye drops and animates the bowl's mixture into that colour. The chosen colour
 * index is recorded per bowl in the controller's selectedColors. Awake parks the list off screen,
 * and ShowAnim slides it in and enables input. StartDropColor holds a block layer for the whole
 * pour. Clear slides the list and the bowls out before calling onCleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class Level3Step4 : BaseStep
{
    [Space]
    public ParticleSystem completeParticle;
    public Transform smallBowlContainer;
    public RectTransform colorBottleList;
    public DynamicAsset colorDrop;

    protected override void Awake()
    {
        base.Awake();
        // Colliders are enabled here, but Init disables them again; ShowAnim turns them back on
        // after the list has arrived.
        foreach (Transform child in smallBowlContainer)
        {
            child.GetComponent<Collider2D>().enabled = true;
        }
        // With the raycaster off, bottles cannot be dragged while the list is parked at anchored x
        // -16; ShowAnim moves it to 0.
        colorBottleList.GetComponent<GraphicRaycaster>().enabled = false;
        colorBottleList.SetAnchoredPosX(-16);
    }

    public override void Init(System.Action onInited)
    {
        // One empty slot per bowl, indexed by the bowl's sibling index. StartDropColor fills a
        // slot, and recolouring a bowl overwrites it. Controllers of other types get no array.
        if (gameController is Level3GameController)
        {
            (gameController as Level3GameController).selectedColors = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        }
        else if (gameController is Level4GameController)
        {
            (gameController as Level4GameController).selectedColors = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        }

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

        uiController.ShowNextButton(1F);

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public override void Clear(System.Action onCleared)
    {
        base.Clear(onCleared);

        colorBottleList.GetComponent<GraphicRaycaster>().enabled = false;
        // Once the 2.2 s list exit finishes, the bowls leave from the last child to the first, 0.2
        // s apart. Child 0 starts at 0.8 s and ends 1.4 s later, which is when onCleared runs.
        // This needs at least five children.
        colorBottleList.DOAnchorPosX(17f, 2.2f)
        .SetEase(Ease.InCubic)
        .OnComplete(() => {
            colorBottleList.gameObject.SetActive(false);
            smallBowlContainer.GetChild(4).DOMoveX(7, 0.6f)
            .SetEase(Ease.InCubic);

            smallBowlContainer.GetChild(3).DOMoveX(7, 0.6f)
            .SetDelay(0.2f)
            .SetEase(Ease.InCubic);

            smallBowlContainer.GetChild(2).DOMoveX(7, 0.6f)
            .SetDelay(0.4f)
            .SetEase(Ease.InCubic);

            smallBowlContainer.GetChild(1).DOMoveX(7, 0.6f)
            .SetDelay(0.6f)
            .SetEase(Ease.InCubic);

            smallBowlContainer.GetChild(0).DOMoveX(7, 0.6f)
            .SetDelay(0.8f)
            .SetEase(Ease.InCubic)
            .OnComplete(() => {
                onCleared();
            });
        });
    }

    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);

        AudioManager.Instance.PlaySoundEffect("Sounds/Slide the sight");
        yield return colorBottleList.DOAnchorPosX(0f, 2f)
        .SetEase(Ease.OutCubic)
        .WaitForCompletion();

        AudioManager.Instance.PlaySoundEffect("VO/Let dye the donuts");

        colorBottleList.GetComponent<GraphicRaycaster>().enabled = true;
        foreach (Transform child in smallBowlContainer) child.GetComponent<Collider2D>().enabled = true;

        gameController.ShowDragTip(new Vector3[] { Vector3.up * 2f, -Vector3.up }, 1.5f, LoopType.Restart);
    }

    public void OnBottleHover(UGUICollisionTriggerTool tool)
    {
        // The whole list stops taking raycasts so no other bottle can be grabbed during the pour.
        // The bowl under the bottle becomes the target.
        colorBottleList.GetComponent<GraphicRaycaster>().enabled = false;
        tool.drager.enabled = false;
        tool.SetDragEnable(false);
        Transform item = tool.drager.dragTarget;
        StartCoroutine(StartDropColor(item, tool.currentCollider.transform));
    }

    public void OnBottleDragEnd(UGUIDrag drager)
    {
        // A bottle that is mid-pour has its drager disabled by OnBottleHover, so it is not sent
        // back here. StartDropColor returns it when it finishes.
        if (drager.enabled && drager.prevParent != null)
        {
            drager.BackPosition(UGUIDrag.DragBackEffect.TweenScale);
        }
    }

    IEnumerator StartDropColor(Transform item, Transform targetBowl)
    {
        BlockLayer.Show("BlockLayer2");

        yield return new WaitForEndOfFrame();
        // The colour index is the bottle name from its seventh character on; a name "abcdef2"
        // gives "2". It builds the dye and mixture asset paths and the value stored in
        // selectedColors.
        string index = item.name.Substring(6);

        Vector3 targetPos = targetBowl.position + Vector3.up * 2f;
        targetPos.z = item.position.z;

        AudioManager.Instance.PlaySoundEffect("Sounds/loading_3");

        // Reparenting to the canvas takes the bottle out of the list so it can move freely to the
        // bowl, 2 units above it.
        Transform canvas = item.GetComponentInParent<Canvas>().transform;
        item.transform.SetParent(canvas);
        yield return item.DOMove(targetPos, 0.5f).SetEase(Ease.OutSine).WaitForCompletion();
        yield return item.DOLocalRotate(new Vector3(0, 0, 180), 0.5f).SetEase(Ease.OutSine).WaitForCompletion();

        colorDrop.gameObject.SetActive(true);
        // The previous drop texture is released only when it differs from the new colour's path,
        // so reusing the same colour keeps it loaded.
        if (!string.IsNullOrEmpty(colorDrop.url) && !colorDrop.url.Equals("Level3/4/coloring" + index + ".png"))
        {
            ResManager.Instance.DisposeAsset(colorDrop.url, ResManager.AssetPath.StreamingAssets);
        }
        colorDrop.url = "Level3/4/coloring" + index + ".png";
        colorDrop.transform.position = item.position - Vector3.up;
        colorDrop.transform.localScale = Vector3.zero;
        colorDrop.transform.DOScale(1f, 0.2f);
        yield return colorDrop.transform.DOMoveY(targetBowl.position.y + 0.2f, 0.75f).WaitForCompletion();
        AudioManager.Instance.PlaySoundEffect("Sounds/InWater");

        // The bowl's colour fade runs alongside the second drop instead of blocking it.
        StartCoroutine(ShowBowlColorFade(targetBowl, index));

        colorDrop.transform.position = item.position - Vector3.up;
        colorDrop.transform.localScale = Vector3.zero;
        colorDrop.transform.DOScale(1f, 0.2f);
        yield return colorDrop.transform.DOMoveY(targetBowl.position.y + 0.2f, 0.75f).WaitForCompletion();
        AudioManager.Instance.PlaySoundEffect("Sounds/InWater");
        colorDrop.gameObject.SetActive(false);

        yield return item.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutSine).WaitForCompletion();

        var drager = item.GetComponent<UGUIDrag>();
        drager.BackPosition(UGUIDrag.DragBackEffect.TweenScale);
        drager.BackPosition();

        item.GetComponent<UGUICollisionTriggerTool>().Reset();

        // Sets the bowl's trigger radius to 1 after its first dyeing.
        targetBowl.GetComponent<CircleCollider2D>().radius = 1;

        yield return new WaitForSeconds(0.1f);
        colorBottleList.GetComponent<GraphicRaycaster>().enabled = true;

        gameController.ShowDragTip(new Vector3[] { Vector3.up * 2f, -Vector3.up }, 1.5f, LoopType.Restart);
        item.GetComponent<UGUICollisionTriggerTool>().SetDragEnable(true);

        uiController.ShowNextButton(0.4f);
        // The bowl's sibling index picks the selectedColors slot, so the child order must match
        // the array built in Init.
        if (gameController is Level3GameController)
        {
            (gameController as Level3GameController).selectedColors[targetBowl.GetSiblingIndex()] = index;
        }
        else if (gameController is Level4GameController)
        {
            (gameController as Level4GameController).selectedColors[targetBowl.GetSiblingIndex()] = index;
        }

        GameManager.PlayRandomSound(
            "CommVO/Great",
            "CommVO/Nice",
            "Sounds/Kids Laughing 2",
            "CommVO/Fabulous",
            "Sounds/Oh yeah",
            "Sounds/Yo Ho",
            "Sounds/Emmmmm~~~ I know what I want",
            "Sounds/Uh-huh",
            "Sounds/Ah ha",
            "CommVO/Good"
        );

        // The block layer shown at the start is removed only after every step of the pour has
        // finished.
        BlockLayer.Remove();
    }

    IEnumerator ShowBowlColorFade(Transform targetBowl, string index)
    {
        var mix3 = targetBowl.Find("Mix3").GetComponent<DynamicAsset>();
        var mix3Render = mix3.GetComponent<SpriteRenderer>();
        var mix2 = targetBowl.Find("Mix2").GetComponent<DynamicAsset>();

        // Frames 1 to 4 play as a cross-fade: Mix3 fades in the new frame over Mix2, then Mix2
        // takes the same image. Each frame therefore lands on top of the last.
        for (int i = 1; i < 5; i++)
        {
            mix3.url = "Level3/4/mixture" + index + "_" + i + ".png";
            mix3Render.color = new Color(1, 1, 1, 0);
            yield return mix3Render.DOFade(1f, 0.1f).SetDelay(0.1f).WaitForCompletion();
            mix2.url = mix3.url;
        }

        // Only frames 1 to 3 are released; frame 4 is still shown by both Mix2 and Mix3.
        for (int i = 1; i < 4; i++)
        {
            string url = "Level3/4/mixture" + index + "_" + i + ".png";
            ResManager.Instance.DisposeAsset(url, ResManager.AssetPath.StreamingAssets);
        }
    }
}
