using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class DecorateEatServeTests
{
    static void Art(string url, int w, int h)
    {
        Scene.Png(Path.Combine(Host.streamingAssetsPath, GameManager.ROOT_PATH + url), w, h);
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 6000 && !done(); i++) Host.Frame();
    }

    static PointerEventData Ptr() { return new PointerEventData(null); }

    static int Painted(Texture2D t, Func<int, bool> column)
    {
        var px = t.GetPixels();
        return Enumerable.Range(0, px.Length).Count(i => px[i].a > 0 && column(i % t.width));
    }

    [Fact]
    public void DecorationBarStampsCandyDropsSprinklesOnTheFoodAndResets()
    {
        Scene.NewWorld();
        var shipped = Host.streamingAssetsPath;
        Host.streamingAssetsPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try { Decorate(); }
        finally
        {
            Directory.Delete(Host.streamingAssetsPath, true);
            Host.streamingAssetsPath = shipped;
        }
    }

    static void Decorate()
    {
        Art("Level2/9/star_mix.png", 200, 200);
        Art("Level1/9/candy/3.png", 100, 100);
        Art("Level1/9/sprinkles/sprinkles4.png", 20, 20);
        var step = Level2StepTests.Step9Scene(out var ui, out var gc, out var candy);
        step.sprinklesIcons = Scene.Add<RectTransform>("sprinklesIcons", ui.transform);
        var sprinkles = Scene.Add<IconButton>("sprinkles", step.sprinklesIcons);
        sprinkles.id = "sprinkles_3";
        var tab = Scene.Add<Toggle>("Sprinkles", step.decoraBar);
        tab.onValueChanged.AddListener(on => step.OnTabBarChange(tab));
        step.dropParticlePrefab = Scene.Sprite("drop", step.transform, 0.2f, 0.2f).transform;
        step.dropParticlePrefab.position = new Vector3(0, 2.5f, 0);
        step.dropParticlePrefab.gameObject.SetActive(false);
        step.decoraBar.gameObject.SetActive(false);
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(2);
        Assert.True(step.decoraBar.gameObject.activeSelf);
        candy.OnPointerClick(Ptr());
        Scene.Tap(new Vector3(0.5f, 0));
        Scene.Run(2);

        var canvas = step.painter.canvasTexture;
        Assert.Equal(1f, canvas.GetPixel(306, 256).a);
        Assert.True(ui.btnNext.gameObject.activeSelf && ui.btnReset.gameObject.activeSelf);
        gc.currentStep.SendMessage("ResetDecoration");
        Assert.Equal(0, Painted(canvas, x => true));

        int children = step.transform.childCount;
        tab.OnPointerClick(Ptr());
        sprinkles.OnPointerClick(Ptr());
        Scene.Tap(Vector3.zero);
        Scene.Run(1);
        Assert.True(step.transform.childCount > children);
        Scene.Run(5);
        Assert.Equal(children, step.transform.childCount);
        Assert.True(Painted(canvas, x => Math.Abs(x - 256) <= 100) > 0);
        Assert.Equal(0, Painted(canvas, x => Math.Abs(x - 256) > 110));
    }

    static SelectServeAndEatStep EatStep(BaseGameUIController ui, BaseGameController gc)
    {
        var step = Scene.Step<SelectServeAndEatStep>(gc);
        gc.selectServeAndEatStep = step;
        step.uiCanvas = (RectTransform)ui.transform;
        foreach (var n in new[] { "BtnServe", "BtnEat", "BtnEatAgain", "BtnTapToEat" }) Scene.Button(n, ui.transform);
        Btn(ui, "BtnServe").AddListener(step.OnClickServe);
        Btn(ui, "BtnEat").AddListener(step.OnClickEat);
        Btn(ui, "BtnEatAgain").AddListener(step.OnClickEatAgain);
        step.camereZoneLeftTop = Scene.Make("leftTop", step.transform).transform;
        step.camereZoneLeftTop.position = new Vector3(-2, 2, 0);
        step.camereZoneRightBottom = Scene.Make("rightBottom", step.transform).transform;
        step.camereZoneRightBottom.position = new Vector3(2, -2, 0);
        step.screenShotLayer = Scene.Make("food", step.transform).transform;
        Scene.Sprite("donut", step.screenShotLayer, 2, 2);
        step.breadParticle = Scene.Add<ParticleSystem>("bread", step.transform);
        step.eatPainter = Scene.Add<MeshFilter>("eatPainter", step.transform).gameObject.AddComponent<RenderTexturePainter>();
        step.eatPainter.gameObject.AddComponent<MeshRenderer>();
        step.eatPainter.gameObject.AddComponent<PaintCompleteChecker>();
        return step;
    }

    static UnityEngine.Events.UnityEvent Btn(BaseGameUIController ui, string name)
    {
        return ui.transform.Find(name).GetComponent<UITouchScale>().onTouchClick;
    }

    [Fact]
    public void EatBitesTheCapturedFoodAwayAndEatAgainStartsOver()
    {
        Scene.NewWorld();
        Host.RegisterResource(GameManager.ROOT_PATH + "Sounds/BITE", new AudioClip("BITE", 0.01f));
        Host.RegisterResource(GameManager.ROOT_PATH + "Sounds/Monster eat", new AudioClip("Monster eat", 0.01f));
        var ui = Scene.Canvas<BaseGameUIController>();
        var gc = Scene.Game<BaseGameController>();
        var step = EatStep(ui, gc);
        var decoration = Scene.Add<MeshFilter>("painter", step.screenShotLayer);
        decoration.gameObject.AddComponent<MeshRenderer>().sortingOrder = 1;
        decoration.gameObject.AddComponent<RenderTexturePainter>().ClickDraw(Scene.Screen(Vector3.zero), null, null, 0.5f);
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(3);
        Assert.Equal(Vector3.one, ui.transform.Find("BtnEat").localScale);
        Assert.True(gc.FoodScreenShot.GetPixel(153, 153).a > 0 && gc.FoodScreenShot.GetPixel(20, 20).a == 0);
        Assert.Equal(Color.white, gc.FoodScreenShot.GetPixel(153, 153));
        Scene.Click(ui.transform.Find("BtnEat"));
        Scene.Run(1.5f);

        var check = step.eatPainter.GetComponent<PaintCompleteChecker>();
        int bites = 0;
        for (float y = -0.8f; y < 1; y += 0.4f)
            for (float x = -0.8f; x < 1; x += 0.4f)
            {
                var before = check.Progress;
                Scene.Tap(new Vector3(x, y));
                if (check.Progress > before) bites++;
            }
        Assert.True(check.Progress > 0.9f && bites > 1);
        Assert.Equal(bites, Host.sounds.Count(s => s == "BITE" || s == "Monster eat"));
        Scene.Run(2);
        Assert.Equal(Vector3.one, ui.transform.Find("BtnEatAgain").localScale);
        Assert.True(ui.btnBack.gameObject.activeSelf && ui.btnNext.gameObject.activeSelf);

        Scene.Click(ui.transform.Find("BtnEatAgain"));
        Assert.Equal(0f, check.Progress);
        Assert.True(step.eatPainter.canvasTexture.GetPixel(153, 153).a > 0);
        Scene.Tap(Vector3.zero);
        Assert.True(check.Progress > 0);
    }

    static ServeStep ServeScene(out BaseGameUIController ui, out BaseGameController gc, out BoxCollider2D zone)
    {
        Scene.NewWorld();
        Host.RegisterResource(GameManager.ROOT_PATH + "Black", Scene.Sprite("Black", null).gameObject);
        ui = Scene.Canvas<BaseGameUIController>();
        gc = Scene.Game<BaseGameController>();
        EatStep(ui, gc);
        var serve = Scene.Step<ServeStep>(gc);
        gc.serveStep = serve;
        Scene.Make("DropPos", serve.transform);
        serve.food = Scene.Sprite("food", serve.transform).transform;
        serve.food.position = new Vector3(0, -2, 0);
        serve.food.gameObject.AddComponent<BoxCollider2D>();
        serve.food.gameObject.AddComponent<SpriteDrag>();
        var tool = serve.food.gameObject.AddComponent<SpriteCollisionTriggerTool>();
        zone = Scene.Add<BoxCollider2D>("zone", serve.transform);
        zone.size = new Vector2(2, 2);
        zone.transform.position = new Vector3(0, 1.2f, 0);
        tool.cols = new Collider2D[] { zone };
        tool.onTrigger.AddListener(serve.OnFoodHoverChildren);
        serve.children = new Animator[4];
        serve.faces = new SpriteRenderer[4];
        for (int i = 0; i < 4; i++)
        {
            serve.children[i] = Scene.Add<Animator>("child" + i, serve.transform);
            Scene.Make("hand_l3", Scene.Make("slots", serve.children[i].transform).transform);
            var mask = Scene.Add<CodingHUI.SpriteMask2>("mask", serve.children[i].transform);
            serve.faces[i] = Scene.Add<SpriteRenderer>("face", mask.transform);
        }
        serve.sharePop = Scene.Make("sharePop", ui.transform, true).transform;
        serve.sharePopRawFood = Scene.Add<RawImage>("food", serve.sharePop);
        serve.sharePopContainer = Scene.Add<RectTransform>("container", serve.sharePop);
        serve.sharePopMask = Scene.Add<Image>("mask", serve.sharePop);
        serve.sharePopLight = Scene.Add<Image>("light", serve.sharePop);
        serve.sharePopBg = Scene.Add<Image>("bg", serve.sharePop).gameObject.AddComponent<DynamicAsset>();
        serve.sharePopBg.url = "Serve/bg.png";
        serve.sharePopText = Scene.Add<Text>("score", serve.sharePopContainer);
        serve.sharePop.gameObject.SetActive(false);
        serve.gameObject.SetActive(false);
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(3);
        Scene.Click(ui.transform.Find("BtnServe"));
        return serve;
    }

    [Fact]
    public void ServeHandsTheFoodToFourChildrenWithAPhotoScoreEach()
    {
        var serve = ServeScene(out var ui, out var gc, out var zone);
        int score = 0;
        for (int i = 0; i < 4; i++)
        {
            Until(() => gc.dragTip.gameObject.activeSelf);
            Assert.True(serve.children[i].gameObject.activeSelf && !ui.btnBack.gameObject.activeSelf);
            Scene.Drag(serve.food.position, zone.transform.position);
            Until(() => serve.sharePop.gameObject.activeSelf);
            if (i == 0) score = int.Parse(serve.sharePopText.text);
            Until(() => !serve.sharePop.gameObject.activeSelf);
            Assert.Equal(score + 200 * (i + 1), int.Parse(serve.sharePopText.text));
            Assert.NotNull(serve.children[i].transform.Find("slots/hand_l3/__"));
        }
        Until(() => ui.btnBack.gameObject.activeSelf);
        Assert.True(ui.btnNext.gameObject.activeSelf && !serve.children[3].gameObject.activeSelf);
        Assert.All(serve.faces, f => Assert.False(f.gameObject.activeSelf));
    }

    [Fact]
    public void LeavingServeMidRoundStopsThePendingPhoto()
    {
        var serve = ServeScene(out var ui, out var gc, out var zone);
        Until(() => gc.dragTip.gameObject.activeSelf);
        Scene.Drag(serve.food.position, zone.transform.position);
        Until(() => ui.btnNext.gameObject.activeSelf);
        Until(() => gc.dragTip.gameObject.activeSelf);
        Scene.Drag(serve.food.position, zone.transform.position);
        Scene.Run(1.2f);
        gc.NextStep();
        Scene.Run(0.4f);
        Assert.False(serve.sharePop.gameObject.activeSelf);
    }
}
