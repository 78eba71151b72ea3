/*
 * Runs the ice-cream scooping step of level 1. Init loads the top and bottom images for the chosen
 * shape and parks the page view and spoon off-screen. Show slides them in, enables the spoon drag
 * and points the Next button at OnIceOK. OnSpoolHover is the central handler: hovering an unlocked
 * "Item…" collider scoops that flavor onto the spoon, and hovering any other collider drops the
 * scoop into the container. OnIceOK then slides the top piece in, OnUpClickDown presses it onto
 * the ice and completes the step, and Clear passes the chosen flavor on to the controller.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class Level1Step8 : BaseStep
{
    [Space]
    public Transform container;
    public DynamicAsset up;
    public DynamicAsset down;
    public SpriteRenderer bg;
    public RectTransform pageView;

    public ParticleSystem completeParticle;
    public SpriteDrag spoonDragerTool;
    /// <summary>
    /// Holds the hovered collider's name after its first four characters, e.g. "Item3" gives "3".
    /// It builds the Level1/8 image paths and is handed to the controller in Clear.
    /// </summary>
    string m_SelectIceIndex;

    void Start()
    {
        // Sets the page view to the canvas's width at a fixed height of 400.
        var canvas = GameObject.FindGameObjectWithTag("Canvas").GetComponent<Canvas>();
        pageView.sizeDelta = new Vector2((canvas.transform as RectTransform).sizeDelta.x, 400);
    }
    /// <summary>
    /// Loads the top and bottom images for the shape the controller holds as selectedShapeName;
    /// onInited is passed to DynamicAsset.Init together with every DynamicAsset below this step.
    /// </summary>
    public override void Init(System.Action onInited)
    {
        string shapeName = (gameController as Level1GameController).selectedShapeName;
        up.url = string.Format("Level1/7/{0}_up.png", shapeName);
        down.url = string.Format("Level1/7/{0}_down.png", shapeName);

        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);

        // Puts the page view and spoon off-screen so ShowAnim can slide them in; the spoon cannot
        // be dragged until EnableSpoon.
        pageView.SetAnchoredPosX(-3000);
        spoonDragerTool.transform.SetLocalPosX(5.5f);
        spoonDragerTool.enabled = false;
    }
    public override void Show()
    {
        StartCoroutine(ShowAnim());

        // While this step is shown, Next runs OnIceOK instead of the controller's default action.
        uiController.OnNextClick = OnIceOK;
    }
    IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.1f);

        AudioManager.Instance.PlaySoundEffect("VO/Wow so many flavors");
        AudioManager.Instance.PlaySoundEffect("Sounds/Slide the sight");
        // Each tween is awaited, so the page slides in over 2 s, then the spoon moves to local x
        // 1.49 over 0.7 s, and only then does dragging start.
        yield return pageView.DOAnchorPosX(0, 2).SetEase(Ease.OutCubic).WaitForCompletion();

        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out");
        yield return spoonDragerTool.transform.DOLocalMoveX(1.49f, 0.7f).SetEase(Ease.OutCubic).WaitForCompletion();

        EnableSpoon();
    }
    void EnableSpoon()
    {
        spoonDragerTool.enabled = true;
        // Scales between the current size and 90% of it forever; OnSpoolHover stops this with
        // DOKill before moving the spoon.
        spoonDragerTool.transform.DOScale(spoonDragerTool.transform.localScale * 0.9f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        gameController.ShowDragTip(new[] { spoonDragerTool.transform.position, Vector3.up * 3 }, 1.5f);
    }
    public override void Complete()
    {
        if (completeParticle)
        {
            completeParticle.Play();
        }

        Level1PageManager.Instance.uiController.ShowNextButton(1);

        if (onComplete != null)
        {
            onComplete();
        }
    }
    public override void Clear(System.Action onCleared)
    {
        base.Clear(onCleared);
        (gameController as Level1GameController).selectedIceName = m_SelectIceIndex;
        (gameController as Level1GameController).table.SetActive(false);
        // onCleared runs only after the page slides out (0.4 s delay plus 0.75 s) and the
        // background has faded over 0.5 s.
        pageView.DOLocalMoveX(3000, 0.75f).SetDelay(0.4f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            bg.DOFade(0, 0.5f).SetEase(Ease.InCubic).OnComplete(() =>
            {
                if (onCleared!=null)
                {
                    onCleared();
                }
            });
        });
    }
    /// <summary>
    /// Called with the tool whose hoverCollider2D was hit. Names starting with "Item" take the
    /// scoop branch; any other name takes the drop branch, which after a scoop is the container,
    /// since tool.cols then holds only its collider.
    /// </summary>
    public void OnSpoolHover(SpriteCollisionTriggerTool tool)
    {
        if (tool.hoverCollider2D.name.IndexOf("Item") == 0)
        {
            var item = tool.hoverCollider2D.GetComponent<IconButton>();
            // A locked item only resets the tool; no selection is stored and nothing animates.
            if (item && item.lockImg)
            {
                tool.Reset();
                return;
            }

            //ice 选中
            tool.drag.enabled = false;
            // Dragging, the tool's collider and scrolling stay off while the sequence runs, so no
            // second hover can start; the last callback turns them back on.
            tool.GetComponent<Collider2D>().enabled = false;
            pageView.GetComponent<ScrollRect>().enabled = false;

            m_SelectIceIndex = tool.hoverCollider2D.name.Substring(4);
            spoonDragerTool.transform.DOKill();
            Sequence seq = DOTween.Sequence();
            // The spoon moves to the item's centre plus (0.5, 0.5), waits 0.2 s, shows the scooped
            // ice growing from zero, then tilts to 15° and back to -10°.
            seq.Append(spoonDragerTool.transform.DOMove(tool.hoverCollider2D.bounds.center + new Vector3(0.5f, 0.5f), 0.6f).SetEase(Ease.OutSine));
            seq.AppendInterval(0.2f);
            seq.AppendCallback(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/Spoon ice cream");
                AudioManager.Instance.PlaySoundEffect("VO/Wow you are very talented", 1f, 0.5f);
                var ice = spoonDragerTool.transform.Find("Ice");
                ice.GetComponent<DynamicAsset>().url = "Level1/8/" + m_SelectIceIndex + ".png";
                ice.gameObject.SetActive(true);
                var scale = ice.localScale;
                ice.localScale = Vector3.zero;
                ice.DOScale(scale, 0.3f).SetDelay(0.2f);
            });

            seq.Append(spoonDragerTool.transform.DOLocalRotate(new Vector3(0, 0, 15), 0.2f).SetEase(Ease.InCubic));
            seq.Append(spoonDragerTool.transform.DOLocalRotate(new Vector3(0, 0, -10), 0.3f).SetEase(Ease.OutCubic));
            seq.AppendInterval(0.2f);
            seq.AppendCallback(() =>
            {
                // With the raycaster off and tool.cols narrowed to the container, the page's items
                // can no longer be picked, so the next hover can only be a drop.
                pageView.parent.GetComponent<GraphicRaycaster>().enabled = false;
                tool.enabled = true;
                tool.cols = new[] { container.GetComponent<Collider2D>() };
                tool.Reset();

                spoonDragerTool.GetComponent<Collider2D>().enabled = true;
                spoonDragerTool.enabled = true;

                spoonDragerTool.transform.DOScale(spoonDragerTool.transform.localScale * 0.9f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

                gameController.ShowDragTip(new[] { spoonDragerTool.transform.position, container.position }, 1.5f);
            });
            seq.Play();

            // This runs right after Play, so the tool stays disabled until the sequence's final
            // callback sets it back to true.
            tool.enabled = false;
        }
        else
        {
            spoonDragerTool.enabled = false;
            spoonDragerTool.transform.DOKill();
            Sequence seq = DOTween.Sequence();
            // The drop branch: the spoon moves over the target with offset (0.25, 0.7), tilts 15°,
            // and after 0.1 s the scoop passes from spoon to container.
            seq.Append(spoonDragerTool.transform.DOMove(tool.hoverCollider2D.bounds.center + new Vector3(0.25f, 0.7f), 0.6f).SetEase(Ease.OutSine));
            seq.AppendInterval(0.2f);

            seq.Append(spoonDragerTool.transform.DOLocalRotate(new Vector3(0, 0, 15), 0.2f).SetEase(Ease.InCubic));
            seq.AppendInterval(0.1f);

            seq.AppendCallback(() =>
            {
                AudioManager.Instance.PlaySoundEffect("Sounds/Liquid hit");

                var oldIce = spoonDragerTool.transform.Find("Ice");
                // An empty url clears the ice image on the spoon.
                oldIce.GetComponent<DynamicAsset>().url = string.Empty;

                var ice = container.Find("Ice");
                var dyAsset = ice.GetComponent<DynamicAsset>();
                var preUrl = dyAsset.url;
                // The handler removes itself on its first onInited, then disposes the container's
                // previous image only if it was set and differs from the new url; switching from
                // 2.png to 5.png disposes 2.png, while picking 2.png again keeps it.
                UnityAction disposePre = null;
                disposePre = () =>
                {
                    dyAsset.onInited.RemoveListener(disposePre);
                    if (!string.IsNullOrEmpty(preUrl) && preUrl != dyAsset.url)
                    {
                        ResManager.Instance.DisposeAsset(preUrl);
                    }
                };
                dyAsset.onInited.AddListener(disposePre);
                dyAsset.url = "Level1/8/" + m_SelectIceIndex + ".png";
                ice.gameObject.SetActive(true);
                ice.localScale = Vector3.zero;
                ice.DOScale(1.5f, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    AudioManager.Instance.PlaySoundEffect("Sounds/Uh-huh");

                    // Returns the drag target to scale 1, zero rotation and local (1.96, -0.48, 0)
                    // before the selection UI is unlocked.
                    tool.drag.dragTarget.DOKill();
                    tool.drag.dragTarget.DOScale(1, 0.4f);
                    tool.drag.dragTarget.DOLocalRotate(Vector3.zero, 0.4f);
                    tool.drag.dragTarget.DOLocalMove(new Vector3(1.96f, -0.48f, 0), 0.5f).SetEase(Ease.InOutSine).OnComplete(() =>
                    {
                        uiController.ShowNextButton(0);

                        pageView.parent.GetComponent<GraphicRaycaster>().enabled = true;
                        pageView.GetComponent<ScrollRect>().enabled = true;
                        tool.drag.enabled = true;
                        tool.enabled = true;
                        // Restoring every page collider, the raycaster and scrolling lets the
                        // player scoop another flavor, which replaces the one in the container.
                        tool.cols = pageView.GetComponentsInChildren<Collider2D>();
                        tool.Reset();

                        spoonDragerTool.transform.DOScale(spoonDragerTool.transform.localScale * 0.9f, 0.7f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
                    });
                });
            });
            seq.Play();
        }
    }
    /// <summary>
    /// Ends flavor selection: the spoon slides out to local x 5, the top piece slides to x 0 after
    /// 0.5 s, and a drag tip then points from it to the container.
    /// </summary>
    void OnIceOK()
    {
        // Clearing the handler means Next no longer runs this method.
        uiController.OnNextClick = null;
        pageView.parent.GetComponent<GraphicRaycaster>().enabled = false;
        pageView.GetComponent<ScrollRect>().enabled = false;
        AudioManager.Instance.PlaySoundEffect("Sounds/Tools slide in and out", 1f, 0.5f);
        spoonDragerTool.enabled = false;
        spoonDragerTool.transform.DOLocalMoveX(5, 0.5f).SetEase(Ease.InCubic);
        up.transform.DOLocalMoveX(0, 0.7f).SetDelay(0.5f).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            gameController.ShowDragTip(new[] { up.transform.position, container.position }, 1.5f);
        });
    }
    /// <summary>
    /// Drops the top piece onto the scoop: it lowers by one unit over 1 s while the ice moves to y
    /// 0.35 and flattens to (1.84, 1.38); Complete runs when the squash ends.
    /// </summary>
    public void OnUpClickDown()
    {
        // Only the first SpriteTouch found among the children is destroyed.
        var spriteTouch = transform.GetComponentInChildren<SpriteTouch>();
        if (spriteTouch)
        {
            Destroy(spriteTouch);
        }

        AudioManager.Instance.PlaySoundEffect("Sounds/Bread fall");
        AudioManager.Instance.PlaySoundEffect("Sounds/Pour corn kernal", 1f, 0.2f);

        gameController.dragTip.gameObject.SetActive(false);
        up.transform.DOLocalMoveY((up.transform.localPosition.y - 1), 1).SetEase(Ease.OutSine);
        var ice = container.Find("Ice");
        ice.DOLocalMoveY(0.35f, 1);
        ice.DOScale(new Vector3(1.84f, 1.38f, 1), 1).SetEase(Ease.OutSine)
        .OnComplete(() =>
        {
            AudioManager.Instance.PlaySoundEffect("CommVO/Sweet");

            Complete();
        });
    }
}
