/*
 * Runs the syrup and toppings step of level 1. Init loads the shape and the ice flavor chosen by
 * the earlier steps. Clicks on syrup icons replace the syrup sprite and show Next and Reset, while
 * candy, fruit and sprinkles clicks only place the click tip before the base class handles the
 * click.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Level1Step9 : BaseStep
{
    [Space]
    public ParticleSystem completeParticle;
    public Transform container;
    public DynamicAsset up;
    public DynamicAsset down;
    public DynamicAsset ice;
    public SpriteRenderer syrup;

    public RectTransform syrupIcons;

    public override void Init(System.Action onInited)
    {
        string shapeName = (gameController as Level1GameController).selectedShapeName;
        string iceName = (gameController as Level1GameController).selectedIceName;
        
        up.url = "Level1/7/"+shapeName+"_up.png";
        down.url = "Level1/7/"+shapeName+"_down.png";
        // iceName is the flavor suffix that Level1Step8.Clear stored on the controller.
        ice.url = "Level1/8/"+iceName+".png";

        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), onInited);
    }

    public override void Show()
    {
        // Invoke calls the method by its string name, so renaming ShowDecoraBar would stop it from
        // running without a compile error.
        Invoke("ShowDecoraBar", 0.1f);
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

        // onCleared runs only after the decoration bar has moved down to y -254 (0.4 s delay plus
        // 0.6 s) and been hidden.
        decoraBar.DOAnchorPosY(-254, 0.6f).SetEase(Ease.InCubic).SetDelay(0.4f).OnComplete(()=>
        {
            decoraBar.gameObject.SetActive(false);
            if (onCleared!=null)
            {
                onCleared();
            }
        });
    }

    /// <summary>
    /// Loads the sprite asynchronously; when it arrives, the previous sprite and its texture are
    /// destroyed before the new one is assigned.
    /// </summary>
    public void ChangeSyrup(string url)
    {
        ResManager.Instance.LoadSpriteFromStreamingAsset(url, (sprite) =>
        {
            if (syrup.sprite != null)
            {
                DestroyImmediate(syrup.sprite.texture, false);
                DestroyImmediate(syrup.sprite, false);
            }
            syrup.sprite = sprite;
        });
    }
    public override void OnTabBarChange(Toggle t)
    {
        base.OnTabBarChange(t);
        // Only a toggle turning on hides the click tip; only a GameObject named exactly "Syrup"
        // opens the syrup icons.
        if (t.isOn)
        {
            gameController.clickTip.gameObject.SetActive(false);
            if (t.gameObject.name.Equals("Syrup"))
            {
                ShowDecoratBarIcons(syrupIcons);
            }
        }
    }

    public override void ResetDecoration()
    {
        base.ResetDecoration();
        fruitPainter.ClearCanvas();
        if (syrup.sprite!=null)
        {
            DestroyImmediate(syrup.sprite.texture, false);
            DestroyImmediate(syrup.sprite, false);
        }
    }

    protected override void OnIconClick(IconButton icon)
    {
        // The parsed id index plus one numbers the file: if GetIndexByString returns "0", the
        // syrup path is Level1/9/syrup/1.png.
        int index = int.Parse(GameManager.GetIndexByString(icon.id)) + 1;
        var parent = icon.transform.parent;
        if (parent == candyIcons)
        {
            // The tip is placed only while the matching flag is false; the candy and sprinkles
            // tips share the position (0, 0.98).
            if (!m_candyTiped)
            {
                gameController.clickTip.SetLocalPosX(0);
                gameController.clickTip.SetLocalPosY(0.98f);
            }
        }
        else if (parent == fruitIcons)
        {
            if (!m_FruitTiped)
            {
                gameController.clickTip.SetLocalPosX(1.32f);
                gameController.clickTip.SetLocalPosY(-0.52f);
            }
        }
        else if (parent == sprinklesIcons)
        {
            if (!m_sprinklesTiped)
            {
                gameController.clickTip.SetLocalPosX(0);
                gameController.clickTip.SetLocalPosY(0.98f);
            }
        }
        else if (parent == syrupIcons)
        {
            ChangeSyrup("Level1/9/syrup/"+index+".png");

            Level1PageManager.Instance.uiController.ShowNextButton(1);
            Level1PageManager.Instance.uiController.ShowResetButton(1.2f);
        }

        // Every click, syrup included, is passed to the base handler after the branch above.
        base.OnIconClick(icon);
    }
}
