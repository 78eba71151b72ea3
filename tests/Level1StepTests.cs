using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class Level1StepTests
{
    Level1UIController ui;
    Level1GameController gc;
    bool done;

    T Begin<T>() where T : BaseStep
    {
        ui = Scene.Canvas<Level1UIController>();
        gc = Scene.Game<Level1GameController>();
        var s = Scene.Step<T>(gc);
        gc.step1 = s;
        s.onComplete = () => done = true;
        return s;
    }

    void Go()
    {
        gc.gameObject.SetActive(true);
        gc.NextStep();
    }

    void GoFromPage()
    {
        gc.gameObject.SetActive(true);
        var go = Scene.Make("Level1PageManager");
        go.SetActive(false);
        var page = go.AddComponent<Level1PageManager>();
        page.uiController = ui;
        page.gameController = gc;
        go.SetActive(true);
    }

    void Finished()
    {
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        Assert.DoesNotContain(Host.log, l => l.Contains("Exception"));
    }

    static Transform Obj(string name, Transform parent, float x, float y)
    {
        var t = Scene.Make(name, parent).transform;
        t.localPosition = new Vector3(x, y);
        return t;
    }

    static BoxCollider2D Box(string name, Transform parent, float x, float y, float w = 1, float h = 1)
    {
        var c = Obj(name, parent, x, y).gameObject.AddComponent<BoxCollider2D>();
        c.size = new Vector2(w, h);
        return c;
    }

    static SpriteDrag Drag(string name, Transform parent, float x, float y, params Collider2D[] cols)
    {
        var go = Box(name, parent, x, y).gameObject;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<DynamicAsset>();
        if (cols.Length > 0) go.AddComponent<SpriteCollisionTriggerTool>().cols = cols;
        return go.AddComponent<SpriteDrag>();
    }

    static SpriteDrag Pourer(string name, Transform parent, float x, float y, Collider2D target, bool hidden = false)
    {
        var d = Drag(name, parent, x, y, target);
        Scene.Make("content", d.transform).AddComponent<ParticleSystem>();
        Scene.Make("part2", d.transform);
        Scene.Make("part3", d.transform);
        d.gameObject.SetActive(!hidden);
        return d;
    }

    static SpriteCollisionTriggerTool Trigger(Component c) => c.GetComponent<SpriteCollisionTriggerTool>();

    static DynamicAsset Art(string name, Transform parent) => Scene.Sprite(name, parent).gameObject.AddComponent<DynamicAsset>();

    static PathCollect Path(Transform parent, float x0, float y0, float x1, float y1)
    {
        var p = Scene.Make("path", parent).AddComponent<PathCollect>();
        p.m_Path = new[] { new Vector3(x0, y0), new Vector3(x1, y1) };
        return p;
    }

    static void Stir(Component tool, int moves)
    {
        var c = tool.transform.position;
        Host.MouseDown(Scene.Screen(c));
        Host.Frame();
        for (int i = 1; i <= moves; i++)
        {
            Host.MouseMove(Scene.Screen(c + new Vector3(Mathf.Cos(i * 0.5f), Mathf.Sin(i * 0.5f)) * 0.6f));
            Host.Frame();
        }
        Host.MouseUp(Scene.Screen(c));
        Host.Frame();
    }

    [Fact]
    public void Step1_FlourAndYeastTwiceSaltOnceThenStirredFull()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step1>();
        var bowl = Box("bowl", s.transform, 0, -2, 3, 2);
        s.bowl = bowl.transform;
        s.bowlFour = Scene.Sprite("flourIn", s.bowl);
        s.bowlYeast = Scene.Sprite("yeastIn", s.bowl);
        s.bowlSalt = Scene.Sprite("saltIn", s.bowl);
        s.mix1 = Scene.Sprite("mix1", s.bowl);
        s.mix2 = Scene.Sprite("mix2", s.bowl);
        s.mix3 = Scene.Sprite("mix3", s.bowl);
        s.flourSpriteDrager = Pourer("flour", s.transform, -4, 2, bowl);
        s.yeastSpriteDrager = Pourer("yeast", s.transform, -2, 2, bowl);
        s.saltSpriteDrager = Pourer("salt", s.transform, 0, 2, bowl);
        s.mixSpriteDrager = Drag("spoon", s.transform, 1, 0);
        var stir = s.mixSpriteDrager.gameObject.AddComponent<SpriteDragTool>();
        s.flourDragPath = s.yeastDragPath = s.saltDragPath = Path(s.transform, -4, 2, 0, -2);
        Trigger(s.flourSpriteDrager).onTrigger.AddListener(s.OnFlourHoverCollider);
        Trigger(s.yeastSpriteDrager).onTrigger.AddListener(s.OnYeastHoverCollider);
        Trigger(s.saltSpriteDrager).onTrigger.AddListener(s.OnSaltHoverCollider);
        stir.onDragMove.AddListener(t => s.OnMixToolHover());
        Go();
        Scene.Run(4);

        foreach (var d in new[] { s.flourSpriteDrager, s.flourSpriteDrager, s.yeastSpriteDrager, s.yeastSpriteDrager, s.saltSpriteDrager })
        {
            Scene.Drag(d.transform.position, bowl.transform.position);
            Scene.Run(6);
        }
        Assert.False(done);
        Stir(s.mixSpriteDrager, 700);
        Scene.Run(3);
        Finished();
    }

    [Fact]
    public void Step2_ButterEggsMilkVanillaSugarThenFirstBowlPoured()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step2>();
        var bowl = Box("bowl", s.transform, 0, -0.3f, 3, 2);
        s.bowl = bowl.transform;
        s.buterPlate = Obj("butterPlate", s.transform, 0, 0);
        s.butterDrager = Pourer("butter", s.buterPlate, 0, 0, bowl);
        s.butterParticle = Scene.Make("butterDrop", s.bowl).AddComponent<ParticleSystem>();
        s.bowlButter = Scene.Make("butterIn", s.bowl).transform;
        s.eggPlate = Obj("eggPlate", s.transform, 0, 0);
        s.eggs = new[] { Drag("egg1", s.eggPlate, -0.6f, 0, bowl), Drag("egg2", s.eggPlate, 0.6f, 0, bowl) };
        s.bowlEggs = new[] { Scene.Make("egg1In", s.bowl), Scene.Make("egg2In", s.bowl) };
        s.milk = Pourer("milk", s.transform, 6, 2.5f, bowl, true);
        s.vanilla = Pourer("vanilla", s.transform, 6, 2.5f, bowl, true);
        s.sugar = Pourer("sugar", s.transform, 6, 2.5f, bowl, true);
        s.step1Bowl = Pourer("step1Bowl", s.transform, 6, 2.5f, bowl, true).transform;
        Scene.Make("Mix3", s.step1Bowl);
        s.bowlMilk = Scene.Sprite("milkIn", s.bowl);
        s.bowlVanilla = Scene.Sprite("vanillaIn", s.bowl);
        s.bowlSugar = Scene.Sprite("sugarIn", s.bowl);
        s.bowlMix = Scene.Make("mixIn", s.bowl).transform;
        s.butterPath = s.eggPath = s.milkPath = s.vanillaPah = s.sugarPath = Path(s.transform, 0, 2.5f, 0, -0.3f);
        Trigger(s.butterDrager).onTrigger.AddListener(s.OnButterHover);
        foreach (var egg in s.eggs) Trigger(egg).onTrigger.AddListener(s.OnEggHover);
        Trigger(s.milk).onTrigger.AddListener(s.OnMilkHover);
        Trigger(s.vanilla).onTrigger.AddListener(s.OnVanillaHover);
        Trigger(s.sugar).onTrigger.AddListener(s.OnSugarHover);
        Trigger(s.step1Bowl).onTrigger.AddListener(s.OnStep1BowlHover);
        Go();
        Scene.Run(3);

        foreach (var d in new Component[] { s.butterDrager, s.eggs[0], s.eggs[1], s.milk, s.vanilla, s.sugar, s.step1Bowl })
        {
            Assert.False(done);
            Scene.Drag(d.transform.position, bowl.transform.position);
            Scene.Run(8);
        }
        Assert.True(s.bowlEggs[1].activeSelf);
        Finished();
    }

    [Fact]
    public void Step3_AutomaticMixerChosenAndStirredFull()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step3>();
        s.bowl = Obj("bowl", s.transform, 0, -2);
        s.bowlAllSprites = new[] { Scene.Sprite("FlourMix1", s.bowl), Scene.Sprite("FlourMix3", s.bowl) };
        s.mixs = new SpriteRenderer[7];
        for (int i = 0; i < 7; i++) s.mixs[i] = Scene.Sprite("mix" + i, s.bowl);
        s.mixTool1 = Drag("spoon", s.transform, -6, 1);
        s.mixTool2 = Drag("mixer", s.transform, 6, 1);
        var blade = Art("mix", s.mixTool2.transform).gameObject.AddComponent<DynamicAssetAnim>();
        blade.isAutoPlay = false;
        blade.path = new[] { "Level1/3/1.png", "Level1/3/2.png" };
        foreach (var tool in new[] { s.mixTool1, s.mixTool2 })
            tool.gameObject.AddComponent<SpriteDragTool>().onDragMove.AddListener(t => s.OnToolHover());
        Go();
        Scene.Run(3);

        Scene.Tap(s.mixTool2.transform.position);
        Scene.Run(2);
        Assert.False(s.mixTool1.GetComponent<Collider2D>().enabled);
        Stir(s.mixTool2, 700);
        Scene.Run(2.5f);
        Assert.False(s.mixTool1.gameObject.activeSelf);
        Finished();
    }

    [Fact]
    public void Step4_DoughRolledFull()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step4>();
        s.dough = Art("dough", Obj("table", s.transform, 6, 0));
        s.flour = Art("flour", s.transform);
        Scene.Make("dust", s.flour.transform).AddComponent<ParticleSystem>();
        s.stickDragTool = Drag("stick", s.transform, 6, -1);
        s.stickDragTool.gameObject.AddComponent<SpriteDragTool>().onDragMove.AddListener(t => s.OnStickMove());
        s.stickTipPath = Path(s.transform, -1, -1, 1, -1);
        Go();
        Scene.Run(4);

        Stir(s.stickDragTool, 700);
        Scene.Run(2.5f);
        Assert.Equal("Level1/4/dough.png", s.dough.url);
        Finished();
    }

    [Fact]
    public void Step5_MouldChosenCutsFourShapes()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step5>();
        s.shapes = Obj("shapes", s.transform, 0, 0);
        s.lines = Obj("lines", s.transform, 0, 0);
        var lines = new Collider2D[4];
        for (int i = 0; i < 4; i++)
        {
            lines[i] = Box("line" + i, s.lines, -3 + 2 * i, -2.5f);
            lines[i].gameObject.AddComponent<SpriteRenderer>();
            lines[i].gameObject.AddComponent<DynamicAsset>();
        }
        Drag("bear", s.shapes, -1.5f, 0, lines);
        var star = Drag("star", s.shapes, 1.5f, 0, lines);
        foreach (Transform shape in s.shapes) Trigger(shape).onTrigger.AddListener(t => s.OnShapeHoverLine());
        Go();
        Scene.Run(4);

        Scene.Tap(star.transform.position);
        Scene.Run(4);
        foreach (var line in lines)
        {
            Scene.Drag(star.transform.position, line.transform.position);
            Scene.Run(2);
        }
        Assert.Equal("star", gc.selectedShapeName);
        Assert.Equal("Level1/5/star.png", lines[3].GetComponent<DynamicAsset>().url);
        Finished();
    }

    [Fact]
    public void Step6_FourDonutsFriedAndPlatedAnOverdoneOneReturns()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step6>();
        gc.selectedShapeName = "star";
        var pan = Box("oilPan", s.transform, 0, -1.5f, 3, 2);
        var plate = Box("plateOK", s.transform, 0, 2.5f, 2, 2);
        s.oilPan = pan.transform;
        s.plateOK = plate.transform;
        s.platefresh = Obj("platefresh", s.transform, 0, 2.5f);
        for (int i = 0; i < 4; i++)
        {
            Obj("place" + i, s.plateOK, i % 2 - 0.5f, i / 2 - 0.5f);
            Trigger(Drag("donut" + i, s.platefresh, i % 2 - 0.5f, i / 2 - 0.5f, pan)).onTrigger.AddListener(s.OnDragHover);
        }
        s.oilParticle = Scene.Make("oil", s.oilPan).AddComponent<ParticleSystem>();
        Go();
        Scene.Run(3);

        var first = s.platefresh.GetChild(0);
        Scene.Drag(first.position, pan.transform.position);
        Scene.Run(11);
        Assert.Equal(s.platefresh, first.parent);
        Assert.Equal("Level1/6/star0.png", first.GetComponent<DynamicAsset>().url);
        Scene.Drag(first.position, plate.transform.position + new Vector3(3, 0));
        Scene.Run(1);

        for (int i = 0; i < 4; i++)
        {
            var donut = s.platefresh.GetChild(0);
            Scene.Drag(donut.position, pan.transform.position);
            Scene.Run(4.5f);
            Assert.Equal("Level1/6/star2.png", donut.GetComponent<DynamicAsset>().url);
            Scene.Drag(donut.position, plate.transform.position);
            Scene.Run(1);
            Assert.Equal(s.plateOK, donut.parent);
        }
        Assert.Equal(0, s.platefresh.childCount);
        Finished();
    }

    [Fact]
    public void Step7_KnifeSlicesAlongThePath()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step7>();
        s.container = Obj("container", s.transform, 0, 0);
        s.up = Art("up", s.container);
        s.down = Art("down", s.container);
        s.line = Scene.Sprite("line", s.container);
        s.knife = Drag("knife", s.transform, 0, 0.5f);
        s.knifePath = Path(s.transform, -2, 0, 2, 0);
        Go();
        Scene.Run(3);

        Scene.Drag(s.knife.transform.position, new Vector3(2, 0.5f), 20);
        Scene.Run(3);
        Assert.False(s.line.gameObject.activeSelf);
        Finished();
    }

    [Fact]
    public void Step8_LockedFlavourRefusedThenScoopedFilledAndClosed()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step8>();
        Host.RegisterResource("CCATS1072/IconLockUGUI", Scene.Make("IconLock"));
        gc.table = Scene.Make("table");
        ui.gameObject.AddComponent<GraphicRaycaster>();
        s.pageView = Scene.Add<RectTransform>("pageView", ui.transform);
        s.pageView.gameObject.AddComponent<ScrollRect>();
        var locked = Box("Item1", s.pageView, -2, 2.5f);
        var icon = locked.gameObject.AddComponent<IconButton>();
        icon.id = "ice_1";
        icon.lockType = LockType.Foods;
        var mint = Box("Item2", s.pageView, 0, 2.5f);
        var berry = Box("Item3", s.pageView, 2, 2.5f);
        var cup = Box("container", s.transform, 0, -1.5f, 3, 1.5f);
        s.container = cup.transform;
        Art("Ice", s.container).gameObject.SetActive(false);
        s.down = Art("down", s.container);
        s.up = Box("up", s.transform, 6, -0.5f, 3, 1).gameObject.AddComponent<DynamicAsset>();
        s.up.gameObject.AddComponent<SpriteTouch>().onTouch.AddListener(s.OnUpClickDown);
        s.bg = Scene.Sprite("bg", s.transform);
        s.spoonDragerTool = Drag("spoon", s.transform, 0, 0, locked, mint);
        var scoop = Art("Ice", s.spoonDragerTool.transform).gameObject;
        scoop.SetActive(false);
        Trigger(s.spoonDragerTool).onTrigger.AddListener(s.OnSpoolHover);
        GoFromPage();
        Scene.Run(5);

        Scene.Drag(s.spoonDragerTool.transform.position, locked.transform.position);
        Scene.Run(1);
        Assert.False(scoop.activeSelf);
        Scene.Drag(s.spoonDragerTool.transform.position, mint.transform.position);
        Scene.Run(2);
        Assert.True(scoop.activeSelf);
        Scene.Drag(s.spoonDragerTool.transform.position, cup.transform.position);
        Scene.Run(3);
        Assert.Equal("Level1/8/2.png", s.container.Find("Ice").GetComponent<DynamicAsset>().url);
        foreach (var flavour in new[] { berry, mint })
        {
            Scene.Drag(s.spoonDragerTool.transform.position, flavour.transform.position);
            Scene.Run(2);
            Scene.Drag(s.spoonDragerTool.transform.position, cup.transform.position);
            Scene.Run(3);
        }
        Assert.True(s.container.Find("Ice").GetComponent<SpriteRenderer>().sprite != null);

        Scene.Click(ui.btnNext);
        Scene.Run(1.5f);
        Scene.Tap(s.up.transform.position);
        Scene.Run(2);
        Finished();
        Scene.Click(ui.btnNext);
        Assert.Equal("2", gc.selectedIceName);
    }

    [Fact]
    public void Step9_SyrupChosenThenCandyTopping()
    {
        Scene.NewWorld();
        var s = Begin<Level1Step9>();
        gc.selectedIceName = "2";
        s.container = Obj("container", s.transform, 0, 0);
        s.up = Art("up", s.container);
        s.down = Art("down", s.container);
        s.ice = Art("ice", s.container);
        s.syrup = Scene.Make("syrup", s.container).AddComponent<SpriteRenderer>();
        s.decoraBar = Scene.Add<RectTransform>("decoraBar", ui.transform);
        Scene.Make("Block", s.decoraBar, true);
        s.decoraBarContent = Scene.Add<RectTransform>("content", s.decoraBar);
        s.candyIcons = Icons("candy", s.decoraBarContent);
        s.syrupIcons = Icons("syrup", ui.transform);
        var candyTab = Scene.Make("Candy", s.decoraBar, true).AddComponent<Toggle>();
        var syrupTab = Scene.Make("Syrup", s.decoraBar, true).AddComponent<Toggle>();
        var tabs = s.decoraBar.gameObject.AddComponent<ToggleGroup>();
        foreach (var tab in new[] { candyTab, syrupTab })
        {
            tab.group = tabs;
            tab.onValueChanged.AddListener(on => s.OnTabBarChange(tab));
        }
        GoFromPage();
        Scene.Run(3);

        syrupTab.OnPointerClick(new PointerEventData(null));
        s.syrupIcons.GetChild(2).GetComponent<IconButton>().OnPointerClick(new PointerEventData(null));
        Scene.Run(1.5f);
        Assert.Equal("Level1/9/syrup/3.png", s.syrup.sprite.name);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        Assert.True(ui.btnReset.gameObject.activeSelf);

        candyTab.OnPointerClick(new PointerEventData(null));
        s.candyIcons.GetChild(0).GetComponent<IconButton>().OnPointerClick(new PointerEventData(null));
        Assert.True(gc.clickTip.gameObject.activeSelf);
        Assert.Equal(0.98f, gc.clickTip.localPosition.y, 3);
        Assert.DoesNotContain(Host.log, l => l.Contains("Exception"));
    }

    static RectTransform Icons(string name, Transform parent)
    {
        var icons = Scene.Add<RectTransform>(name, parent);
        for (int i = 0; i < 3; i++) Scene.Make(name + i, icons, true).AddComponent<IconButton>().id = name + "_" + i;
        return icons;
    }
}
