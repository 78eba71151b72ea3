/*
 * Base behaviour for one game step. It finds its game controller among its parents and the UI
 * controller on the object tagged Canvas, and leaves Init, Show and Complete to subclasses. Its
 * shared decoration feature swaps one of three icon groups (candy, fruit, sprinkles) into a
 * sliding bar, and OnIconClick records the chosen icon. A container press then reaches
 * OnMouseDownContainer, which either paints the chosen texture through a RenderTexturePainter or
 * drops sprinkle particles that paint where they land on a 2D collider. m_PreDownTime, refreshed
 * after each placement, throttles presses, while Clear, Destroy and the unlock methods handle
 * teardown and unlocking.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using System;
using System.Collections.Generic;

public abstract class BaseStep : MonoBehaviour
{
    [HideInInspector]
    public int stepIndex;
    [Header("和上一步切换效果")]
    public StepTransition stepTran;

    public Action onComplete;

    protected BaseGameController m_gameController;
    protected BaseGameUIController m_uiController;

    [Header("BaseStep Decora UI")]
    public RectTransform decoraBar;

    public RectTransform decoraBarContent;

    public RectTransform fruitIcons;

    public RectTransform sprinklesIcons;

    public RectTransform candyIcons;

    /// <summary>
    /// Selections are 1-based index strings set by OnIconClick. While a group's selection is null
    /// or empty, OnMouseDownContainer does nothing for that group.
    /// </summary>
    protected string m_CandySelectIndex;
    protected string m_fruitSelectIndex;

    protected string m_sprinklesSelectIndex;

    [Header("BaseStep Decora")]
    public Transform dropParticlePrefab;

    public RenderTexturePainter painter;

    public RenderTexturePainter fruitPainter;

    /// <summary>
    /// Each flag makes the click tip appear only the first time an icon of that group is chosen.
    /// </summary>
    protected bool m_FruitTiped;
    protected bool m_candyTiped;
    protected bool m_sprinklesTiped;
    /// <summary>
    /// Real time of the last finished placement, used to ignore presses that come too soon after
    /// it.
    /// </summary>
    private float m_PreDownTime;

    public BaseGameController gameController
    {
        get { return m_gameController; }
    }

    public BaseGameUIController uiController
    {
        get { return m_uiController; }
    }

    protected virtual void Awake()
    {
        m_gameController = GetComponentInParent<BaseGameController>();
        // Needs an active object tagged Canvas that carries a BaseGameUIController.
        m_uiController = GameObject.FindGameObjectWithTag("Canvas").GetComponent<BaseGameUIController>();
    }

    public virtual void Clear(Action onCleared)
    {
        gameController.clickTip.gameObject.SetActive(false);
        gameController.dragTip.gameObject.SetActive(false);

        gameController.mixTip.gameObject.SetActive(false);

        uiController.proBar.Hide();

        // Stops every coroutine on this component, including sprinkle drops in flight, whose
        // particles are then left where they are.
        StopAllCoroutines();
    }

    /// <summary>
    /// Disposes the loaded asset of every DynamicAsset below this object, inactive ones included.
    /// An asset is kept if it is cached, shares a url with an entry in exclude, or its url contains
    /// UI/CommUI.xml. A null exclude keeps nothing back.
    /// </summary>
    public virtual void Destroy(DynamicAsset[] exclude)
    {
        var assets = GetComponentsInChildren<DynamicAsset>(true);
        foreach (var asset in assets)
        {
            if (asset.asset != null && !asset.asset.cached)
            {
                bool canDispose = true;
                if (exclude != null)
                {
                    foreach (var ex in exclude)
                    {
                        if (ex.asset != null && asset.asset != null && ex.asset.url.Equals(asset.asset.url))
                        {
                            canDispose = false;
                            break;
                        }
                    }
                }

                if (canDispose && asset.asset.url.IndexOf("UI/CommUI.xml") == -1)
                {
                    asset.asset.Dispose();
                }
            }
        }
    }

    public abstract void Init(Action onInited);

    public virtual void ShowDecoraBar()
    {
        AudioManager.Instance.PlaySoundEffect("Sounds/Selection bar move in", 1f, 0.2f);

        decoraBar.gameObject.SetActive(true);
        decoraBar.Find("Block").gameObject.SetActive(true);
        // After 0.1 s the bar slides up to y 230 with an overshoot, then the voice line plays.
        // ShowDecoratBarIcons below runs at once and opens with the candy group.
        decoraBar.DOAnchorPosY(230f, 0.85f).SetEase(Ease.OutBack).SetDelay(0.1f).OnComplete(() =>
        {
            AudioManager.Instance.PlaySoundEffect("VO/Time to decorate");
        });

        ShowDecoratBarIcons(candyIcons);
    }

    public virtual void HideDecoraBar()
    {
        // Block is switched on while the bar slides down to y -253. The bar object is deactivated
        // only once the tween ends.
        decoraBar.Find("Block").gameObject.SetActive(true);
        decoraBar.DOAnchorPosY(-253f, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            decoraBar.gameObject.SetActive(false);
        });
    }

    protected virtual void ShowDecoratBarIcons(RectTransform icons)
    {
        // Only one group sits in decoraBarContent at a time, as child 0, so decoraBarContent must
        // already hold a child. The old group is detached, moved far out of view and hidden before
        // the new group is parented and reset, and the content is placed at x 600.
        var currentIcon = decoraBarContent.GetChild(0);
        if (currentIcon)
        {
            currentIcon.SetParent(null);
            currentIcon.SetPosY(3000f);
            currentIcon.gameObject.SetActive(false);
        }

        icons.gameObject.SetActive(true);
        icons.SetParent(decoraBarContent);
        icons.localScale = Vector3.one;
        icons.anchoredPosition = Vector2.zero;
        decoraBarContent.SetAnchoredPosX(600);
        decoraBar.Find("Block").gameObject.SetActive(false);

        // Buttons are wired once per group: a set OnClick on the first child is taken to mean the
        // whole group is wired. Every child must carry an IconButton.
        if (icons.GetChild(0).GetComponent<IconButton>().OnClick == null)
        {
            foreach (Transform child in icons)
            {
                var iconButton = child.gameObject.GetComponent<IconButton>();
                iconButton.OnClick = OnIconClick;
            }
        }
    }

    /// <summary>
    /// Acts only when a toggle turns on, choosing the group by the toggle object's name. Any other
    /// name is ignored.
    /// </summary>
    public virtual void OnTabBarChange(Toggle t)
    {
        if (t.isOn)
        {
            switch (t.gameObject.name)
            {
                case "Candy":
                    ShowDecoratBarIcons(candyIcons);
                    break;
                case "Fruit":
                    {
                        ShowDecoratBarIcons(fruitIcons);
                    }
                    break;
                case "Sprinkles":
                    ShowDecoratBarIcons(sprinklesIcons);
                    break;
            }
        }
    }

    public virtual void OnMouseDownContainer()
    {
        var duringTime = 0.1f;
        if (Application.platform == RuntimePlatform.Android)
        {
            duringTime = 0.2f;
        }
        // A press within 0.1 s (0.2 s on Android) of the last finished placement is dropped. The
        // time is set only inside the load callbacks or at the end of ShowDropParticle, so presses
        // are not throttled until a placement completes.
        if (Time.realtimeSinceStartup - m_PreDownTime < duringTime)
            return;

        AudioManager.Instance.PlaySoundEffect("UI/button_common");

        // The press position is captured now because the texture arrives later in a callback,
        // possibly after the pointer has moved.
        var pos = Input.mousePosition;
        var currentIcon = decoraBarContent.GetChild(0);
        if (currentIcon == candyIcons)
        {
            gameController.clickTip.gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(m_CandySelectIndex))
            {
                var url = "Level1/9/candy/" + m_CandySelectIndex + ".png";
                // For example, selection 3 loads Level1/9/candy/3.png, draws it at a random size
                // from 0.4 to 0.8, and destroys the texture right after drawing.
                ResManager.Instance.LoadTexture2DFromStreamingAsset(url,obj =>
               {
                   painter.ClickDraw(pos, null, obj, UnityEngine.Random.Range(0.4f, 0.8f));
                   DestroyImmediate(obj);

                   m_PreDownTime = Time.realtimeSinceStartup;
               });


                uiController.ShowNextButton(1);
                uiController.ShowResetButton(1.2f);
            }
        }
        else if (currentIcon == fruitIcons)
        {
            gameController.clickTip.gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(m_fruitSelectIndex))
            {
                var url = "Level1/9/fruits/" + m_fruitSelectIndex + ".png";
                ResManager.Instance.LoadTexture2DFromStreamingAsset(url, obj =>
                {
                    // Fruit is drawn on fruitPainter when it is assigned (size 0.4 to 1.0),
                    // otherwise on the main painter (size 0.5 to 1.0).
                    if (fruitPainter == null)
                    {
                        painter.ClickDraw(pos, null, obj, UnityEngine.Random.Range(0.5f, 1.0f));
                    }
                    else
                    {
                        fruitPainter.ClickDraw(pos, null, obj, UnityEngine.Random.Range(0.4f, 1.0f));
                    }

                    DestroyImmediate(obj);

                    m_PreDownTime = Time.realtimeSinceStartup;
                });

                uiController.ShowNextButton(1);
                uiController.ShowResetButton(1.2f);
            }
        }
        else if (currentIcon == sprinklesIcons)
        {
            gameController.clickTip.gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(m_sprinklesSelectIndex))
            {
                // The sprinkle selection is parsed as an int to pick the image set. The Next and
                // Reset buttons appear at 3 s and 3.2 s, later than for candy and fruit (1 s and
                // 1.2 s).
                StartCoroutine(ShowDropParticle(int.Parse(m_sprinklesSelectIndex)));

                if(!m_sprinklesTiped)
                {
                    gameController.clickTip.SetLocalPosY(0.98f);
                    gameController.clickTip.gameObject.SetActive(true);
                    m_sprinklesTiped = true;
                }

                uiController.ShowNextButton(3);
                uiController.ShowResetButton(3.2f);

                AudioManager.Instance.PlaySoundEffect("Sounds/Shake sprinkles");
            }
        }
    }

    protected virtual void OnIconClick(IconButton icon)
    {
        // Stores a 1-based selection by adding one to the parsed value, so a parsed 0 becomes 1
        // and later loads file 1.png of the group.
        var index = int.Parse(GameManager.GetIndexByString(icon.id))+1;

        var parent = icon.transform.parent;
        // The group is identified by the icon's direct parent, so icons must sit directly under
        // candyIcons, fruitIcons or sprinklesIcons.
        if (parent == candyIcons)
        {
            m_CandySelectIndex = index.ToString();

            if(!m_candyTiped)
            {
                gameController.clickTip.gameObject.SetActive(true);
                m_candyTiped = true;
            }
        }
        else if (parent == fruitIcons)
        {
            m_fruitSelectIndex = index.ToString();

            if (!m_FruitTiped)
            {
                gameController.clickTip.gameObject.SetActive(true);
                m_FruitTiped = true;
            }
        }
        else if (parent == sprinklesIcons)
        {
            m_sprinklesSelectIndex = index.ToString();
            if(!m_sprinklesTiped)
            {
                gameController.clickTip.gameObject.SetActive(true);
                m_sprinklesTiped = true;
            }
        }

        // One of these clips plays on every choice, including a repeat of the same icon.
        GameManager.PlayRandomSound(new string[] { "CommVO/GreatChoice", "CommVO/Great", "CommVO/Nice", "CommVO/Yummy", "CommVO/Delicious",
        "CommVO/Beautiful","CommVO/Fabulous","Sounds/Kids Laughing 3","Sounds/Kids Laughing 2","Sounds/Oh yeah","Sounds/Yo Ho",
        "Sounds/Emmmmm~~~ I know what I want","Sounds/Uh-huh","Sounds/Ah ha","CommVO/Good"},0);
    }

    private Transform CreateOneParticle(string url)
    {
        var obj = Instantiate(dropParticlePrefab);
        obj.gameObject.SetActive(true);
        obj.SetParent(transform);
        // Each particle gets a random uniform scale from 0.1 to 0.6, which is later used as its
        // painted size when it lands.
        obj.localScale = Vector3.one * UnityEngine.Random.Range(0.1f, 0.6f);

        var sr = obj.GetComponent<SpriteRenderer>();
        ResManager.Instance.LoadAsset(new ResManager.Asset(url, ResManager.AssetType.Sprite, ResManager.AssetPath.StreamingAssets),
                    obj1 =>
                    {
                        // The sprite arrives asynchronously. The check skips the assignment if the
                        // particle has already been destroyed.
                        if (sr)
                        {
                            sr.sprite = obj1.sprite;
                        }
                    });

        return obj;
    }

    //需要去动态加载跌落粒子
    private int[] sprinkles = new int[] { 5, 5, 3, 0, 0, 0, 0, 6, 5, 3, 3, 2 };
    IEnumerator ShowDropParticle(int index)
    {
        for (var i = 0; i < 30; i++)
        {
            // sprinkles holds, for each 1-based sprinkle index, how many image variants exist, so
            // the index must lie between 1 and 12. Index 1 has 5, so one of sprinkles1_1 to
            // sprinkles1_5 is picked (Random.Range excludes its int upper bound). Index 4 has 0,
            // so the single file sprinkles4.png is used.
            var url = "Level1/9/sprinkles/" + 
                "sprinkles" + index +
                "_" + UnityEngine.Random.Range(1, sprinkles[index - 1] + 1) + ".png";
            if (sprinkles[index - 1] == 0)
            {
                url = "Level1/9/sprinkles/" + "sprinkles" + index + ".png";
            }
            var child = CreateOneParticle(url);
            // Thirty particles are spread within ±2 units horizontally and ±0.3 units vertically
            // around the prefab's position.
            child.position = dropParticlePrefab.transform.position + new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-0.3f, 0.3f), 0);

            // Two frames pass before each particle starts falling. A particle whose sprite has not
            // arrived by then is destroyed by DropParticle without falling.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            StartCoroutine(DropParticle(child));
        }

        // The debounce time is refreshed only after all 30 particles are launched, roughly 60
        // frames plus 0.1 s after the press.
        yield return new WaitForSeconds(0.1f);
        m_PreDownTime = Time.realtimeSinceStartup;
    }

    IEnumerator DropParticle(Transform paritcle)
    {
        var sr = paritcle.GetComponent<SpriteRenderer>();
        if (sr.sprite != null)
        {
            // Falls a random 0.5 to 5.5 units at 2 units per second, taking between 0.25 and 2.75
            // seconds, along the negative of its own up axis.
            var moveDistance = 0.5f + UnityEngine.Random.value * 5;
            while (moveDistance > 0)
            {
                moveDistance -= Time.deltaTime * 2;

                sr.transform.Translate(-Time.deltaTime * Vector3.up * 2);

                yield return new WaitForEndOfFrame();
            }

            // Landing is judged by whether any 2D collider is at the final point. With none, the
            // particle fades out over 0.2 s and is destroyed. With one, its sprite texture is
            // painted at that point's screen position through the main camera, sized by its x
            // scale, and the particle is destroyed.
            if (Physics2D.OverlapPoint(sr.transform.position) == null)
            {
                sr.DOFade(0, 0.2f).OnComplete(() => { Destroy(sr.gameObject); });
            }
            else
            {
                painter.ClickDraw(Camera.main.WorldToScreenPoint(sr.transform.position), Camera.main, sr.sprite.texture,
                    sr.transform.localScale.x);
                Destroy(sr.gameObject);
            }
        }
        else
        {
            Destroy(sr.gameObject);
        }
    }

    public abstract void Show();

    public abstract void Complete();

    /// <summary>
    /// Wipes everything drawn on painter's canvas.
    /// </summary>
    public virtual void ResetDecoration()
    {
        painter.ClearCanvas();
    }

    public virtual void OnUnlockLevels()
    {
        // Unlocks tools in this object's hierarchy, inactive ones included, that have a lock image
        // and the Foods lock type.
        foreach (var tool in transform.GetComponentsInChildren<BaseTool>(true))
        {
            if (tool.lockImg != null && tool.lockType == LockType.Foods)
            {
                tool.Unlock();
            }
        }
    }

    public virtual void OnUnlockContents()
    {
        foreach (var tool in transform.GetComponentsInChildren<BaseTool>(true))
        {
            if (tool.lockImg != null && tool.lockType == LockType.Decora)
            {
                tool.Unlock();
            }
        }

        // Decora-locked icon buttons anywhere below this object are unlocked as well as tools.
        foreach (var icon in transform.GetComponentsInChildren<IconButton>(true))
        {
            if (icon.lockImg != null && icon.lockType == LockType.Decora)
            {
                icon.Unlock();
            }
        }

        //食材和糖果和撒糖约定使用对应IconButton下的IconButton进行操作
        if (fruitIcons)
        {
            // The three groups are also walked directly, because ShowDecoratBarIcons moves them
            // out of this hierarchy: the shown group goes under decoraBarContent and the others
            // are unparented. The search above may not reach them there.
            for (var i = 0; i < fruitIcons.childCount; i++)
            {
                var icon = fruitIcons.GetChild(i).GetComponent<IconButton>();
                if (icon.lockImg != null && icon.lockType == LockType.Decora)
                {
                    icon.Unlock();
                }
            }
        }

        if (sprinklesIcons)
        {
            for (var i = 0; i < sprinklesIcons.childCount; i++)
            {
                var icon = sprinklesIcons.GetChild(i).GetComponent<IconButton>();
                if (icon.lockImg != null && icon.lockType == LockType.Decora)
                {
                    icon.Unlock();
                }
            }
        }

        if (candyIcons)
        {
            for (var i = 0; i < candyIcons.childCount; i++)
            {
                var icon = candyIcons.GetChild(i).GetComponent<IconButton>();
                if (icon.lockImg != null && icon.lockType == LockType.Decora)
                {
                    icon.Unlock();
                }
            }
        }
    }

    public void HideSkipButton()
    {
        // Forwards to the UI controller.
        uiController.HideSkipButton();
    }
}
