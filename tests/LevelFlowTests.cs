/*
 * Loads whole level scenes through SceneLoading and checks startup and the button flows from end
 * to end. Open registers a scene builder with Host, starts loading, and runs the host. The builder
 * creates a camera, a canvas with the level's UI controller, the game controller, the caller's
 * steps and the page manager. The UI and the game controller are kept in static fields, which
 * Started and the later assertions read, so each test must call Open first. Popups that are loaded
 * by resource path are built by hand and registered with Host before Open.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class LevelFlowTests
{
    /// <summary>
    /// These are overwritten by every Open, so they always refer to the scene that was opened last.
    /// </summary>
    static BaseGameUIController ui;
    static BaseGameController gc;

    /// <summary>
    /// The builder runs when the scene loads, not at registration time. steps(g) runs before the
    /// page manager is created, so the steps are assigned by then. sceneId defaults to empty; only
    /// the locked-level test passes food1, and that scene then shows the lock.
    /// </summary>
    static void Open<TPage, TUI, TGame>(string scene, Action<TGame> steps, string sceneId = "")
        where TPage : BasePageManager where TUI : BaseGameUIController where TGame : BaseGameController
    {
        Host.RegisterScene(scene, () =>
        {
            Scene.MainCamera();
            ui = Scene.Canvas<TUI>();
            var g = Scene.Game<TGame>();
            gc = g;
            steps(g);
            Scene.Page<TPage>(ui, g).sceneId = sceneId;
        });
        SceneLoading.Create(scene, 0.1f);
        Host.Run(4);
    }

    /// <summary>
    /// Runs the checks shared by every test after loading. Loading must have finished, the module
    /// must match the level, the given step must be current, and the drag tip must be showing. Back
    /// must sit at y 0, Skip at x -120, and the food record must read 1.
    /// </summary>
    static void Started(string module, BaseStep step)
    {
        Assert.True(SceneLoading.current == null);
        Assert.Equal(module, ModuleManager.Instance.currentModule);
        Assert.Same(step, gc.currentStep);
        Assert.True(gc.dragTip.gameObject.activeSelf);
        Assert.Equal(0, ui.btnBack.rectTransform.anchoredPosition.y, 3);
        Assert.Equal(-120, ui.btnSkip.rectTransform.anchoredPosition.x, 3);
        Assert.Equal(1, GameManager.GetFoodRecord());
    }

    /// <summary>
    /// Unlike StepKit.Tool, this always adds the collider and the trigger tool, with no handler and
    /// no target.
    /// </summary>
    static SpriteDrag Drag(string name, Component parent)
    {
        var d = Scene.Add<SpriteDrag>(name, parent.transform);
        d.gameObject.AddComponent<BoxCollider2D>();
        d.gameObject.AddComponent<SpriteCollisionTriggerTool>();
        return d;
    }

    static Transform Node(string name, Component parent) => Scene.Make(name, parent.transform).transform;

    /// <summary>
    /// Sets only the fields Level 1's first step needs on entry, plus a flour path from (3, 0, 0)
    /// to the origin, and installs the step as step1.
    /// </summary>
    static Level1Step1 L1Step1(Level1GameController g)
    {
        var s = Scene.Step<Level1Step1>(g);
        s.bowl = Node("bowl", s);
        s.flourSpriteDrager = Drag("flour", s);
        s.yeastSpriteDrager = Drag("yeast", s);
        s.saltSpriteDrager = Drag("salt", s);
        s.mixSpriteDrager = Scene.Add<SpriteDrag>("mix", s.transform);
        s.mixSpriteDrager.gameObject.AddComponent<SpriteDragTool>();
        s.bowlFour = Scene.Sprite("bowlFour", s.bowl);
        s.bowlYeast = Scene.Sprite("bowlYeast", s.bowl);
        s.flourDragPath = Scene.Add<PathCollect>("flourPath", s.transform);
        s.flourDragPath.m_Path = new[] { Vector3.right * 3, Vector3.zero };
        g.step1 = s;
        return s;
    }

    [Fact]
    public void Level1StartsWithFlourToPour()
    {
        Scene.NewWorld();
        Level1Step1 s = null;
        Open<Level1PageManager, Level1UIController, Level1GameController>("CCATS1072_Level1", g => s = L1Step1(g));
        Started("food1.0_core_donuticecreamsandwich", s);
        Assert.True(s.flourSpriteDrager.enabled);
    }

    static Level2Step7 L2Step7(Level2GameController g)
    {
        var s = Scene.Step<Level2Step7>(g);
        s.bowl = Node("bowl", s);
        // The cast shows that Make with true returns a RectTransform, which the GraphicRaycaster
        // on the cup list needs.
        s.cupList = (RectTransform)Scene.Make("cupList", s.transform, true).transform;
        s.cupList.gameObject.AddComponent<GraphicRaycaster>();
        s.mixTool = Scene.Add<SpriteDrag>("mixTool", s.transform);
        g.step1 = s;
        return s;
    }

    [Fact]
    public void Level2StartsWithColoursToPour()
    {
        Scene.NewWorld();
        Level2Step7 s = null;
        Open<Level2PageManager, Level2UIController, Level2GameController>("CCATS1072_Level2", g => s = L2Step7(g));
        Started("food1.0_core_galaxydonuts", s);
        Assert.True(s.cupList.GetComponent<GraphicRaycaster>().enabled);
    }

    static Level3Step1 L3Step1(Level3GameController g)
    {
        var s = Scene.Step<Level3Step1>(g);
        s.bowl = Node("bowl", s);
        s.yeastSpriteDrager = Drag("yeast", s);
        s.saltSpriteDrager = Drag("salt", s);
        s.bowlYeast = Scene.Sprite("bowlYeast", s.bowl);
        g.step1 = s;
        return s;
    }

    [Fact]
    public void Level3StartsWithYeastToPour()
    {
        Scene.NewWorld();
        Level3Step1 s = null;
        Open<Level3PageManager, Level3UIController, Level3GameController>("CCATS1072_Level3", g => s = L3Step1(g));
        Started("food1.0_core_glitterdonuts", s);
        Assert.True(s.yeastSpriteDrager.enabled);
    }

    [Fact]
    public void Level4StartsWithIceSugarToPour()
    {
        Scene.NewWorld();
        Level4Step9 s = null, s2 = null;
        Open<Level4PageManager, Level4UIController, Level4GameController>("CCATS1072_Level4", g =>
        {
            // Builds two separate Step9 instances, so the skip below can be seen moving from step1
            // to step2.
            Level4Step9 Step9()
            {
                var x = Scene.Step<Level4Step9>(g);
                x.bowl = Node("bowl", x);
                Scene.Sprite("jam", x.bowl).gameObject.AddComponent<DynamicAsset>();
                x.griddleSpriteDrag = Scene.Add<SpriteDrag>("griddle", x.transform);
                x.iceSuagarDrag = Scene.Add<SpriteDrag>("iceSugar", x.transform);
                return x;
            }
            g.step1 = s = Step9();
            g.step2 = s2 = Step9();
            g.skipStepIndex = 2;
        });
        Started("food1.0_core_rainbowdonuts", s);
        Assert.True(s.iceSuagarDrag.enabled);
        // Level 4 resolves its jam asset from a Level3 path.
        Assert.Equal("Level3/7/jam_1/4.png", s.bowl.Find("jam").GetComponent<DynamicAsset>().url);

        Scene.Click(ui.btnSkip);
        Host.Run(3);
        Assert.Same(s2, gc.currentStep);
    }

    [Fact]
    public void Level5StartsWithMilkToPour()
    {
        Scene.NewWorld();
        Level5Step1 s = null;
        Open<Level5PageManager, Level5UIController, Level5GameController>("CCATS1072_Level5", g =>
        {
            g.step1 = s = Scene.Step<Level5Step1>(g);
            s.bowl = Node("bowl", s);
            s.milk = Drag("milk", s);
            s.eggPlate = Node("eggPlate", s);
            s.bowlMilk = Scene.Sprite("bowlMilk", s.bowl);
        });
        Started("food1.0_core_giantdonutcake", s);
        Assert.True(s.milk.enabled);
    }

    static Transform Food(BaseStep s)
    {
        var food = Scene.Sprite("food", s.transform).transform;
        food.gameObject.AddComponent<DynamicAsset>();
        Scene.Sprite("mix", food).gameObject.AddComponent<DynamicAsset>();
        return food;
    }

    static RectTransform Rect(string name, Component parent) => (RectTransform)Scene.Make(name, parent.transform, true).transform;

    /// <summary>
    /// Runs the host so the popup can appear, checks its start_over frame, then reads the named
    /// button by reflection. GetField finds only public fields, so a wrong name returns null and
    /// GetValue then throws.
    /// </summary>
    static UITouchScale Tip(string button)
    {
        Host.Run(2);
        Assert.Equal("start_over", GameTipPopUp.Instance.info.frameName);
        return (UITouchScale)typeof(GameTipPopUp).GetField(button).GetValue(GameTipPopUp.Instance);
    }

    static void RegisterGameTip()
    {
        // The popup is built in code and registered under its resource path, so the game's Home
        // confirmation can load it.
        var tip = Scene.Make("GameTipPopUp", null, true).AddComponent<GameTipPopUp>();
        tip.mask = Scene.Add<Image>("mask", tip.transform);
        tip.container = Rect("container", tip);
        tip.btnClose = Scene.Button("close", tip.container).GetComponent<UITouchScale>();
        tip.btnYes = Scene.Button("yes", tip.container).GetComponent<UITouchScale>();
        tip.btnNo = Scene.Button("no", tip.container).GetComponent<UITouchScale>();
        tip.info = Scene.Add<Image>("info", tip.container).gameObject.AddComponent<DynamicAsset>();
        Host.RegisterResource("CCATS1072/GameTipPopUp", tip.gameObject);
    }

    [Fact]
    public void Level2ButtonsSkipNextResetHomeThenServeOrEatThenSelectPage()
    {
        Scene.NewWorld();
        RegisterGameTip();
        Level2Step7 s7 = null;
        Level2Step8 s8 = null;
        Level2Step9 s9 = null;
        SelectServeAndEatStep eat = null;
        IconButton candy = null;
        Open<Level2PageManager, Level2UIController, Level2GameController>("CCATS1072_Level2", g =>
        {
            s7 = L2Step7(g);
            g.step2 = s8 = Scene.Step<Level2Step8>(g);
            s8.bowl = Node("bowl", s8);
            s8.bling = Scene.Make("bling", s8.transform);
            s8.food = Food(s8);
            s8.food.gameObject.AddComponent<BoxCollider2D>();
            s8.food.gameObject.AddComponent<SpriteTouch>().onTouch.AddListener(s8.OnMouseDownFood);
            g.step3 = s9 = Scene.Step<Level2Step9>(g);
            s9.stepTran = StepTransition.FadeInOut;
            s9.food = Food(s9);
            // The tap listener is on the mix child, not on the food itself.
            s9.food.GetChild(0).gameObject.AddComponent<SpriteTouch>().onTouch.AddListener(s9.OnMouseDownContainer);
            s9.painter = Scene.Add<RenderTexturePainter>("painter", s9.transform);
            s9.decoraBar = Rect("decoraBar", s9);
            Scene.Make("Block", s9.decoraBar);
            s9.decoraBarContent = Rect("content", s9.decoraBar);
            Scene.Make("none", s9.decoraBarContent);
            s9.candyIcons = Rect("Candy", s9.decoraBar);
            candy = Scene.Add<IconButton>("candy_0", s9.candyIcons);
            candy.id = "candy_0";
            g.skipStepIndex = 2;
            g.selectServeAndEatStep = eat = Scene.Step<SelectServeAndEatStep>(g);
            // The eat painter also needs a MeshFilter and a MeshRenderer on the same object.
            eat.eatPainter = Scene.Add<MeshFilter>("eatPainter", eat.transform).gameObject.AddComponent<RenderTexturePainter>();
            eat.eatPainter.gameObject.AddComponent<MeshRenderer>();
            eat.camereZoneLeftTop = Node("leftTop", eat);
            // The camera zone corners span a 4 by 4 square centred on the origin.
            eat.camereZoneLeftTop.position = new Vector3(-2, 2, 0);
            eat.camereZoneRightBottom = Node("rightBottom", eat);
            eat.camereZoneRightBottom.position = new Vector3(2, -2, 0);
            eat.screenShotLayer = Node("food", eat);
            eat.uiCanvas = Rect("ui", eat);
            // The four buttons are plain objects under the UI canvas, found by these names.
            foreach (var b in new[] { "BtnServe", "BtnEat", "BtnEatAgain", "BtnTapToEat" }) Scene.Make(b, eat.uiCanvas, true);
        });

        // Skipping from step 7 first shows the white block. Once it is done, step 8 is current,
        // step 7 is destroyed so it compares equal to null, and Skip is hidden.
        Scene.Click(ui.btnSkip);
        Host.Run(0.3f);
        Assert.True(ui.whiteBlock.gameObject.activeSelf);
        Host.Run(2.5f);
        Assert.Same(s8, gc.currentStep);
        Assert.True(s7 == null);
        Assert.False(ui.btnSkip.gameObject.activeSelf);

        Scene.Tap(s8.food.position);
        Host.Run(4);
        Assert.True(ui.btnNext.gameObject.activeSelf);

        // After 0.3 the white block must be showing and more than 0.3 opaque.
        Scene.Click(ui.btnNext);
        Host.Run(0.3f);
        Assert.True(ui.whiteBlock.gameObject.activeSelf && ui.whiteBlock.color.a > 0.3f);
        Host.Run(3);
        Assert.Same(s9, gc.currentStep);
        Assert.False(ui.whiteBlock.gameObject.activeSelf);

        // Selecting the candy and then tapping the food paints at least one visible pixel. Reset
        // must clear every pixel at once, without running the host.
        candy.OnPointerClick(new PointerEventData(null));
        Scene.Tap(s9.food.position);
        Host.Run(2);
        Assert.Contains(s9.painter.canvasTexture.GetPixels(), c => c.a > 0);
        Assert.True(ui.btnReset.gameObject.activeSelf);
        Scene.Click(ui.btnReset);
        Assert.DoesNotContain(s9.painter.canvasTexture.GetPixels(), c => c.a > 0);

        // Answering No closes the tip and starts no scene load.
        Scene.Click(ui.btnHome);
        Scene.Click(Tip("btnNo"));
        Host.Run(1.5f);
        Assert.True(GameTipPopUp.Instance == null && SceneLoading.current == null);

        // Next moves from the last step to the serve-and-eat step, and the following Next loads
        // the select page.
        Scene.Click(ui.btnNext);
        Host.Run(3);
        Assert.Same(eat, gc.currentStep);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        Scene.Click(ui.btnNext);
        Host.Run(1);
        Assert.Equal("CCATS1072_SelectPage", SceneLoading.currSceneName);
    }

    [Fact]
    public void LockedLevelShowsTheLockAndPlaysOnceAnAdUnlocksIt()
    {
        Scene.NewWorld();
        RegisterGameTip();
        var locked = Scene.Make("SceneLocked", null, true).AddComponent<ScenLockedController>();
        locked.mask = Scene.Add<Image>("mask", locked.transform);
        locked.lockBtn = Scene.Add<Button>("lock", locked.transform).transform;
        Host.RegisterResource("CCATS1072/SceneLocked", locked.gameObject);
        var store = Scene.Make("MiniStore", null, true).AddComponent<MiniStorePopUp>();
        store.mask = Scene.Add<Image>("mask", store.transform);
        store.container = Rect("container", store);
        store.close = Scene.Button("close", store.container);
        // Every listed store field is filled with an Image by reflection, so each name must be a
        // public field of MiniStorePopUp.
        foreach (var f in new[] { "fullpack", "decorapack", "mainStore", "free", "foodPack" })
            typeof(MiniStorePopUp).GetField(f).SetValue(store, Scene.Add<Image>(f, store.container));
        Host.RegisterResource("CCATS1072/MiniStore", store.gameObject);

        Level1Step1 s = null;
        // With sceneId food1 the lock opens under the UI canvas and the food record stays at 0.
        Open<Level1PageManager, Level1UIController, Level1GameController>("CCATS1072_Level1", g => s = L1Step1(g), "food1");
        Assert.Same(ui.transform, ScenLockedController.Instance.transform.parent);
        Assert.Equal(0, GameManager.GetFoodRecord());

        // With a reward ready, OnClickGetFree and then the reward callback must remove the lock
        // and start the level as normal.
        PluginManager.Instance.rewardReady = true;
        MiniStorePopUp.Instance.OnClickGetFree();
        PluginManager.Instance.OnAdsRewardAction("", 1, false);
        Host.Run(6);
        Assert.True(ScenLockedController.Instance == null);
        Started("food1.0_core_donuticecreamsandwich", s);

        Scene.Click(ui.btnHome);
        // Answering Yes loads the select page.
        Scene.Click(Tip("btnYes"));
        Host.Run(2);
        Assert.Equal("CCATS1072_SelectPage", SceneLoading.currSceneName);
    }

    [Fact]
    public void FullScreenAdPausesTimeAndSoundUntilItCloses()
    {
        Scene.NewWorld();
        Open<Level3PageManager, Level3UIController, Level3GameController>("CCATS1072_Level3", g => L3Step1(g));
        // While a full-screen ad shows, the drag tip must stay in place, and the time scale and
        // audio volume must both be 0.
        PluginManager.Instance.OnAdsShowHandler(AdType.FullScreen);
        var tip = gc.dragTip.position;
        Host.Run(1);
        Assert.Equal(tip, gc.dragTip.position);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(0, AudioListener.volume);
        // When the ad closes, the tip moves again and both values return to 1.
        PluginManager.Instance.OnAdsRemoveHandler(AdType.FullScreen);
        Host.Run(0.3f);
        Assert.NotEqual(tip, gc.dragTip.position);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(1, AudioListener.volume);
    }
}
