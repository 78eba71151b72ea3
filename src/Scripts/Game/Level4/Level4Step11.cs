/*
 * Shows the finished donut for decorating. Init rebuilds the donut with its coating already
 * applied and, once the assets are ready, adds a collider and turns on touch. Show moves and
 * enlarges the dish, then opens the decoration bar. Clear slides the bar away before it calls
 * onCleared.
 */
using UnityEngine;
using DG.Tweening;

public class Level4Step11 : BaseStep
{
    [Space()]
    public ParticleSystem completeParticle;

    public Transform dish;
    Transform m_bread;
    public override void Init(System.Action onInited)
    {
        //init bread mask and image
        string moduleName = (gameController as Level4GameController).selectedModulName;

        m_bread = dish.Find("Bread");
        
        // Image 0 is the base donut, the same file an empty colour slot falls back to below.
        string nohole = "Level3/9/donut" + moduleName + "/0.png";
        m_bread.GetComponent<DynamicAsset>().url = nohole;

        for (int i = 0; i < 5; i++)
        {
            string color = Level4PageManager.Instance.gameController.selectedColors[i];
            if (color == string.Empty) color = "0";
            Transform part = m_bread.Find((i+1).ToString());
            part.GetComponent<DynamicAsset>().url = "Level3/9/donut" + moduleName + "/" + color + ".png";

			string maskurl = "Level3/5/mould" + moduleName + "_shadow" + (i + 1) + ".png";
            ResManager.Instance.LoadAsset(new ResManager.Asset(maskurl, ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets, false), ( obj ) => {
                part.GetComponent<BreadController>().SetMask(obj.texture);
            });
        }

        //init bread decoration
        string bowlName = (gameController as Level4GameController).selecteBottleName;
        // The coating is set directly here, with no fade, from the module and bottle names.
        m_bread.Find("Color").GetComponent<DynamicAsset>().url = "Level3/9/mould" + moduleName + "/" + bowlName + ".png";

        DynamicAsset.Init(GetComponentsInChildren<DynamicAsset>(), () => {
            // The collider is added only after the assets are ready; Unity builds a
            // PolygonCollider2D's shape from the sprite on the same object, and it is then shifted
            // 0.18 units up.
            PolygonCollider2D collider2d = m_bread.gameObject.AddComponent<PolygonCollider2D>();
            collider2d.offset = new Vector2(0, 0.18f);
            m_bread.GetComponent<SpriteTouch>().enabled = true;
            onInited();
        });
    }

    public override void Show()
    {
        // The dish moves to (0, -0.8) after 0.1 s, then scales to 1.5, and only then is the
        // decoration bar shown.
        dish.DOLocalMove(new Vector3(0, -0.8F), 0.61f).SetEase(Ease.InOutSine).SetDelay(0.1f).OnComplete(() => {
            dish.DOScale(1.5f, 0.6f).SetEase(Ease.InOutSine).OnComplete(ShowDecoraBar);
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
        // The bar slides down to y -254 after a 0.4 s delay and is deactivated; onCleared is
        // null-checked here.
        decoraBar.DOAnchorPosY(-254, 0.6f).SetDelay(0.4f).SetEase(Ease.InCubic).OnComplete(() =>
        {
            decoraBar.gameObject.SetActive(false);
            if (onCleared != null)
                onCleared();
        });
    }

    public override void ShowDecoraBar()
    {
        base.ShowDecoraBar();
        // Lowers the click tip to local y -0.2 after the base shows the bar.
        gameController.clickTip.SetLocalPosY(-.2f);
    }
}
