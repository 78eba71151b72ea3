/*
 * Covers the later Level 3 steps: filling a mould, baking, jam, glitter and candy decoration. Open
 * resets the world, creates the UI and game controllers in shared fields, makes the step step1 and
 * points its onComplete at the done field. Play then starts everything through a Level3PageManager
 * and runs scene time. Each test therefore calls Open first, builds its objects on the returned
 * step, and calls Play last before interacting. Box, Part, Bread and Drag are small builders for
 * collider boxes, DynamicAsset sprites, donut parts and draggable tools.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class Level3StepTests
{
    /// <summary>
    /// These fields are shared by Open, Play and each test. xUnit builds a new class instance per
    /// test, so done starts false in each one.
    /// </summary>
    Level3GameController gc;
    Level3UIController ui;
    bool done;

    T Open<T>() where T : BaseStep
    {
        Scene.NewWorld();
        ui = Scene.Canvas<Level3UIController>();
        gc = Scene.Game<Level3GameController>();
        var step = Scene.Step<T>(gc);
        gc.step1 = step;
        // A step that later gets another handler added with += keeps this one, as Step 10 does.
        step.onComplete = () => done = true;
        return step;
    }

    void Play(float seconds)
    {
        // The page manager is built inactive and switched on only after its controllers are
        // assigned and the game controller is active, so its start-up code already sees both
        // references.
        var pm = Scene.Make("PageManager");
        pm.SetActive(false);
        var p = pm.AddComponent<Level3PageManager>();
        p.gameController = gc;
        p.uiController = ui;
        gc.gameObject.SetActive(true);
        pm.SetActive(true);
        Scene.Run(seconds);
    }

    static Transform Box(string name, Transform parent, float x = 0, float y = 0, float size = 1)
    {
        var go = Scene.Make(name, parent);
        // The collider is size by size; the default of 1 gives a 1 by 1 box, and the small bowls
        // use 0.6.
        go.AddComponent<BoxCollider2D>().size = Vector2.one * size;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go.transform;
    }

    /// <summary>
    /// Every part is a SpriteRenderer with a DynamicAsset. If T is one of those, the existing
    /// component is returned; otherwise T is added. For example, Part&lt;SpriteRenderer&gt; returns
    /// the renderer and Part&lt;BreadController&gt; adds a new BreadController.
    /// </summary>
    static T Part<T>(string name, Transform parent) where T : Component
    {
        var go = Scene.Add<SpriteRenderer>(name, parent).gameObject;
        go.AddComponent<DynamicAsset>();
        var c = go.GetComponent<T>();
        return c ? c : go.AddComponent<T>();
    }

    /// <summary>
    /// Builds a Bread object under the dish with parts 1 to 5 carrying BreadController, then one
    /// DynamicAsset part per extra name. When box is true a collider is added so taps or drags can
    /// hit the bread.
    /// </summary>
    static Transform Bread(Transform dish, bool box, params string[] parts)
    {
        var bread = Part<DynamicAsset>("Bread", dish).transform;
        if (box) bread.gameObject.AddComponent<BoxCollider2D>();
        for (int i = 1; i <= 5; i++) Part<BreadController>(i.ToString(), bread);
        foreach (var n in parts) Part<DynamicAsset>(n, bread);
        return bread;
    }

    /// <summary>
    /// Adds SpriteDrag first and then T to the same object, and hands T to wire for its listeners
    /// or collider list before returning it.
    /// </summary>
    static T Drag<T>(Transform t, Action<T> wire) where T : Component
    {
        t.gameObject.AddComponent<SpriteDrag>();
        var tool = t.gameObject.AddComponent<T>();
        wire(tool);
        return tool;
    }

    [Fact]
    public void Level3Step5_FillsTheChosenMould()
    {
        var s = Open<Level3Step5>();
        s.smallBowlContainer = Scene.Make("Bowls", s.transform).transform;
        s.smallBowlContainer.localPosition = new Vector3(0, -3.5f, 0);
        // Five small bowls all sit at the container's centre with 0.6 boxes, each holding a Mix
        // DynamicAsset.
        for (int i = 0; i < 5; i++) Scene.Make("Mix", Box("Bowl" + i, s.smallBowlContainer, 0, 0, 0.6f)).AddComponent<DynamicAsset>();
        var moulds = new Transform[3];
        // Three moulds share the spot (0, 1.5); each has placeholders p1 to p5 and hidden
        // BreadController parts 1 to 5.
        for (int m = 0; m < 3; m++)
        {
            moulds[m] = Box("Mould" + (m + 1), s.transform, 0, 1.5f);
            for (int i = 1; i <= 5; i++)
            {
                Scene.Make("p" + i, moulds[m]);
                Part<BreadController>(i.ToString(), moulds[m]).gameObject.SetActive(false);
            }
        }
        s.modul1 = moulds[0]; s.modul2 = moulds[1]; s.modul3 = moulds[2];
        var spoon = Box("Spoon", s.transform, 5.5f, -1.5f);
        Part<DynamicAsset>("In", spoon);
        Drag<SpriteCollisionTriggerTool>(spoon, t => t.onTrigger.AddListener(s.OnSpoonHover));
        s.spoon = spoon.GetComponent<SpriteDrag>();
        s.spoon.triggerPos = Scene.Make("Tip", spoon).transform;
        // The spoon starts hidden and is dragged only after the mould tap and the wait that
        // follows it.
        spoon.gameObject.SetActive(false);

        Play(3);
        // The tap at the moulds' shared spot is expected to pick mould 2, which the asserts check
        // through selectedModulName.
        Scene.Tap(moulds[1].position);
        Scene.Run(4.5f);
        // One scoop and one pour per small bowl, five trips in all; after the last one, part 5 of
        // mould 2 must be active.
        foreach (Transform bowl in s.smallBowlContainer)
        {
            Scene.Drag(spoon.position, bowl.position);
            Scene.Run(3);
            Scene.Drag(spoon.position, moulds[1].position);
            Scene.Run(3);
        }
        Scene.Run(1);

        Assert.Equal("2", gc.selectedModulName);
        Assert.True(moulds[1].Find("5").gameObject.activeSelf);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
    }

    [Fact]
    public void Level3Step6_BakesTheMouldAfterTheOvenKnobs()
    {
        var s = Open<Level3Step6>();
        // The mould object is named Mould3 to match selectedModulName "3".
        gc.selectedModulName = "3";
        var mould = Scene.Make("Mould3", s.transform).transform;
        for (int i = 1; i <= 5; i++) Part<BreadController>(i.ToString(), mould);
        Scene.Add<ParticleSystem>("Smoke", mould);
        s.oven = Scene.Make("Oven", s.transform).transform;
        foreach (var n in new[] { "Door", "TriggleTime", "TriggleTemperature", "light" }) Part<DynamicAsset>(n, s.oven);
        var o = s.ovenPopUp = Scene.OvenPopUp(ui.transform);

        Play(6);
        // A downward drag of 300 per event is sent 90 times to each knob, time first and then
        // temperature, with one frame stepped after each event.
        var down = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(0, -300) };
        foreach (var knob in new[] { o.time, o.temp })
            for (int i = 0; i < 90; i++)
            {
                knob.GetComponent<EventTriggerListener>().OnDrag(down);
                Host.Frame();
            }
        Scene.Run(13);

        // Part 5's property block must show a blend of 1 with a blend texture set, and the popup
        // must be destroyed. The o == null check uses Unity's overloaded equality, which is true
        // for a destroyed object.
        var block = new MaterialPropertyBlock();
        mould.Find("5").GetComponent<SpriteRenderer>().GetPropertyBlock(block);
        Assert.Equal(1f, block.GetFloat("_Blend"), 2);
        Assert.NotNull(block.GetTexture("_BlendTex"));
        Assert.True(o == null);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
    }

    [Fact]
    public void Level3Step7_TwoSpoonsOfJamIceSugarAndStir()
    {
        var s = Open<Level3Step7>();
        s.jamAndSauceList = Scene.Add<RectTransform>("JamList", ui.transform);
        s.jamAndSauceList.gameObject.AddComponent<GraphicRaycaster>();
        // The jam icon's parent chain is JamList, ScrollView, Content, View.
        var view = Scene.Make("View", Scene.Make("Content", Scene.Make("ScrollView", s.jamAndSauceList, true).transform, true).transform, true).transform;
        var icon = Scene.Make("jam_2", view, true).AddComponent<IconButton>();
        var bottle = Box("JamBottle_2", s.transform, 5.5f, 1.5f);
        Scene.Add<SpriteRenderer>("JamIn", bottle);
        s.bowl = Box("Bowl", s.transform, 0, -1);
        foreach (var n in new[] { "jam", "jam1", "bowlSugar" }) Part<DynamicAsset>(n, s.bowl);
        s.mixs = new SpriteRenderer[3];
        for (int i = 0; i < 3; i++) s.mixs[i] = Part<SpriteRenderer>("mix" + i, s.bowl);
        // Only the jam sprite is listed in bowlAllSprites.
        s.bowlAllSprites = new[] { s.bowl.Find("jam").GetComponent<SpriteRenderer>() };
        var spoon = Box("Spoon", s.transform, 5.5f, -1.5f);
        Part<DynamicAsset>("In", spoon);
        // The spoon's SpriteDrag is taken through the trigger tool's drag member.
        s.spoon = Drag<SpriteCollisionTriggerTool>(spoon, t => t.onTrigger.AddListener(s.OnSpoonHover)).drag;
        var griddle = Box("Pan", s.transform, 5.5f, -3);
        Scene.Make("Griddle", griddle).SetActive(false);
        Scene.Add<ParticleSystem>("Sugar", griddle);
        Drag<SpriteDragTool>(griddle, t => t.onDragMove.AddListener(s.OnGriddleSpriteDragMove));
        s.griddleSpriteDrag = griddle.GetComponent<SpriteDrag>();
        s.griddlePath = Scene.Add<PathCollect>("Path", griddle);
        s.griddlePath.m_Path = new[] { Vector3.zero, Vector3.right };
        var sugar = Box("IceSugar", s.transform, 5.5f, 2);
        Scene.Add<ParticleSystem>("Drop", sugar);
        // The ice sugar trigger tests only against the griddle's collider and calls
        // OnIceSuagarHover.
        s.iceSugarDrag = Drag<SpriteCollisionTriggerTool>(sugar, t => { t.cols = new[] { griddle.GetComponent<Collider2D>() }; t.onTrigger.AddListener(s.OnIceSuagarHover); }).drag;
        var mixer = Box("MixTool", s.transform, 5.5f, -0.5f);
        mixer.gameObject.AddComponent<DynamicAsset>();
        s.mixTool = Drag<SpriteDragTool>(mixer, t => t.onDragMove.AddListener(t1 => s.OnMixToolHover())).GetComponent<SpriteDrag>();
        // All four tools start hidden and are used only after the jam icon is clicked and the wait
        // that follows it.
        foreach (var go in new[] { spoon, griddle, sugar, mixer }) go.gameObject.SetActive(false);

        Play(4);
        icon.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Scene.Run(2.5f);
        // Two spoon trips from the bottle to the bowl come first, then the sugar onto the griddle,
        // a griddle stir and a mixer stir, each stir moving one unit left.
        for (int i = 0; i < 2; i++)
        {
            Scene.Drag(spoon.position, bottle.position);
            Scene.Run(3);
            Scene.Drag(spoon.position, s.bowl.position);
            Scene.Run(3);
        }
        Scene.Run(3);
        Scene.Drag(sugar.position, griddle.position);
        Scene.Run(5);
        Scene.Drag(griddle.position, griddle.position + Vector3.left, 700);
        Scene.Run(2);
        Scene.Drag(mixer.position, mixer.position + Vector3.left, 700);
        Scene.Run(2);

        // Icon jam_2 is expected to give the bottle name jam2, and the last mix layer the url of
        // that jam's fourth image.
        Assert.Equal("jam2", gc.selecteBottleName);
        Assert.Equal("Level3/7/jam2/4.png", s.mixs[2].GetComponent<DynamicAsset>().url);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
    }

    [Fact]
    public void Level3Step9_DipsTheDonutInTheJam()
    {
        var s = Open<Level3Step9>();
        // Mould 3 and jam2 together are expected to give the Color url Level3/9/mould3/jam2.png.
        gc.selectedModulName = "3";
        gc.selecteBottleName = "jam2";
        s.bowl = Box("Bowl", s.transform, 5.8f, -1);
        foreach (var n in new[] { "jam", "sauce" }) Part<DynamicAsset>(n, s.bowl);
        s.dish = Scene.Make("Dish", s.transform).transform;
        var bread = Bread(s.dish, true, "Color");
        Drag<SpriteCollisionTriggerTool>(bread, t => { t.cols = new[] { s.bowl.GetComponent<Collider2D>() }; t.onTrigger.AddListener(s.OnBreadHoverBowl); });
        // The bread's SpriteDrag starts disabled, and the test drags the bread only after the Play
        // wait.
        bread.GetComponent<SpriteDrag>().enabled = false;
        s.waterAnim = Part<DynamicAssetAnim>("Water", s.bowl);
        s.waterAnim.isAutoPlay = false;

        Play(3);
        Scene.Drag(bread.position, s.bowl.position);
        Scene.Run(4);

        Assert.Equal("Level3/7/jam2/4.png", s.bowl.Find("jam").GetComponent<DynamicAsset>().url);
        Assert.Equal("Level3/9/mould3/jam2.png", bread.Find("Color").GetComponent<DynamicAsset>().url);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
    }

    [Fact]
    public void Level3Step10_GlitterChosenAndShakenOnTheDonut()
    {
        var s = Open<Level3Step10>();
        gc.selectedModulName = "3";
        s.dish = Scene.Make("Dish", s.transform).transform;
        s.dish.position = new Vector3(5.8f, 0, 0);
        var bread = Bread(s.dish, true, "Color", "glitter", "glitter1");
        s.glitersList = Scene.Add<RectTransform>("GlitterList", ui.transform);
        s.glitersList.gameObject.AddComponent<GraphicRaycaster>();
        var icon = Scene.Make("Glitter3", Scene.Make("ScrollView", s.glitersList, true).transform, true).AddComponent<IconButton>();
        icon.id = "glitter_3";
        s.glitersParticle = Scene.Add<ParticleSystem>("Glitters", s.transform);
        // Choosing glitter_3 is expected to pick index 2, red, as the particle start colour.
        s.gliterColors = new[] { Color.white, Color.clear, Color.red };
        int completes = 0;
        // This second handler counts completions alongside the done handler set by Open.
        s.onComplete += () => completes++;

        Play(5);
        icon.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        // The bread is tapped three times, twice back to back, yet completion must fire exactly
        // once.
        Scene.Tap(bread.position);
        Scene.Tap(bread.position);
        Scene.Run(1.5f);
        Scene.Tap(bread.position);
        Scene.Run(1.5f);
        Assert.Equal(1, completes);

        Assert.Equal("3", gc.selectedGlitterName);
        Assert.Equal(Color.red, s.glitersParticle.main.startColor.color);
        Assert.Equal("Level3/10/donut_glitter3/glitter3.png", bread.Find("glitter").GetComponent<DynamicAsset>().url);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
    }

    [Fact]
    public void Level3Step11_CandyStampedOnTheDonut()
    {
        var s = Open<Level3Step11>();
        s.dish = Scene.Make("Dish", s.transform).transform;
        var bread = Bread(s.dish, false, "Color", "glitter");
        // SpriteTouch starts disabled and routes taps to OnMouseDownContainer.
        bread.gameObject.AddComponent<SpriteTouch>().enabled = false;
        bread.GetComponent<SpriteTouch>().onTouch.AddListener(s.OnMouseDownContainer);
        s.painter = Scene.Add<RenderTexturePainter>("Painter", s.transform);
        s.decoraBar = Scene.Add<RectTransform>("DecoraBar", ui.transform);
        Scene.Make("Block", s.decoraBar);
        s.decoraBarContent = Scene.Add<RectTransform>("Content", s.decoraBar);
        s.candyIcons = Scene.Add<RectTransform>("Candy", s.decoraBarContent);
        var icon = Scene.Make("Candy2", s.candyIcons, true).AddComponent<IconButton>();
        icon.id = "candy_2";

        Play(4);
        icon.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Scene.Tap(bread.position);
        Scene.Run(2);

        // Stamping must leave at least one pixel with alpha above zero on the painter's canvas
        // texture.
        Assert.Contains(s.painter.canvasTexture.GetPixels(), c => c.a > 0);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        Assert.True(ui.btnReset.gameObject.activeSelf);
    }
}
