/*
 * Runs Level 5 steps 1, 3, 4, 5, 10 and 11 in isolation with the StepKit helpers, each on a fresh
 * world with a Level5GameController and a Level5UIController. Each test builds the objects its
 * step reads, enters the step with Go, and replays the player's drags, taps or knob turns with
 * scene runs between them. It then checks that onComplete fired once, that the Next button is
 * visible, and that the step's visible results are right.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class Level5StepTests
{
    [Fact]
    public void Step1_MilkEggsVanillaSugarIntoTheBowl()
    {
        var s = StepKit.Setup<Level5GameController, Level5Step1>(out var gc);
        var t = s.transform;
        s.bowl = StepKit.Box("Bowl", t, 0, -1.5f);
        s.bowlMilk = Scene.Sprite("Milk", s.bowl);
        s.bowlVanilla = Scene.Sprite("Vanilla", s.bowl);
        s.bowlSugar = Scene.Sprite("Sugar", s.bowl);
        s.bowlEggs = new[] { StepKit.Node("Egg1", s.bowl).gameObject, StepKit.Node("Egg2", s.bowl).gameObject };
        // Every ingredient in the bowl starts hidden; the assertions at the end expect the eggs
        // shown and milk, vanilla and sugar fully opaque.
        foreach (var g in new Component[] { s.bowlMilk, s.bowlVanilla, s.bowlSugar, s.bowlEggs[0].transform, s.bowlEggs[1].transform })
            g.gameObject.SetActive(false);
        // The milk, vanilla and sugar tools share the spot (6, 2). Vanilla and sugar start
        // inactive, so only one of the three can be dragged at a time.
        s.milk = StepKit.Tool("MilkBottle", t, 6, 2, s.OnMilkHover, s.bowl);
        s.eggPlate = StepKit.Node("EggPlate", t, 6, 2);
        s.eggs = new[] { StepKit.Tool("Egg1", s.eggPlate, -0.6f, 0, s.OnEggHover, s.bowl), StepKit.Tool("Egg2", s.eggPlate, 0.6f, 0, s.OnEggHover, s.bowl) };
        s.vanilla = StepKit.Tool("VanillaBottle", t, 6, 2, s.OnVanillaHover, s.bowl);
        s.sugar = StepKit.Tool("SugarBag", t, 6, 2, s.OnSugarHover, s.bowl);
        Scene.Add<ParticleSystem>("Pour", s.sugar.transform);
        // Every tool starts with its drag disabled. Only milk and vanilla get a hidden Drop child.
        foreach (var d in new[] { s.milk, s.eggs[0], s.eggs[1], s.vanilla, s.sugar })
        {
            d.Has<DynamicAsset>();
            d.enabled = false;
            if (d == s.milk || d == s.vanilla) StepKit.Node("Drop", d.transform).gameObject.SetActive(false);
        }
        s.vanilla.gameObject.SetActive(false);
        s.sugar.gameObject.SetActive(false);
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(2);
        // Tool positions are read again before each drag, since earlier steps may move the tools.
        // The order is milk, both eggs, vanilla, then sugar.
        Scene.Drag(s.milk.transform.position, s.bowl.position);
        Scene.Run(6);
        foreach (var egg in s.eggs)
        {
            Scene.Drag(egg.transform.position, s.bowl.position);
            Scene.Run(1.5f);
        }
        Scene.Run(2);
        Scene.Drag(s.vanilla.transform.position, s.bowl.position);
        Scene.Run(5);
        Scene.Drag(s.sugar.transform.position, s.bowl.position);
        Scene.Run(7);

        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        Assert.True(s.bowlEggs[0].activeSelf && s.bowlEggs[1].activeSelf);
        Assert.Equal(1f, s.bowlMilk.color.a);
        Assert.Equal(1f, s.bowlVanilla.color.a);
        Assert.Equal(1f, s.bowlSugar.color.a);
    }

    [Fact]
    public void Step3_BatterSpoonedIntoBothMoulds()
    {
        var s = StepKit.Setup<Level5GameController, Level5Step3>(out var gc);
        var t = s.transform;
        s.bowl = StepKit.Node("Bowl", t, 0, -4);
        StepKit.Node("Mix7", s.bowl);
        // Both moulds sit at the same position (6, -1.5), so a drag to either one ends on
        // overlapping colliders.
        s.modul1 = StepKit.Box("Mould1", t, 6, -1.5f);
        s.modul2 = StepKit.Box("Mould2", t, 6, -1.5f);
        // Each mould's Mix7 starts at zero scale and must grow to a y scale of 1.08 after two
        // spoonfuls.
        foreach (var m in new[] { s.modul1, s.modul2 }) StepKit.Node("Mix7", m).localScale = Vector3.zero;
        // No target is passed, so the spoon's trigger tool gets no cols assigned.
        s.spoon = StepKit.Tool("Spoon", t, 6, 3.37f, s.OnSpoonHover);
        StepKit.Node("In", s.spoon.transform).gameObject.SetActive(false);
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(3);
        // Four spoonfuls go in, alternating mould 1 and mould 2, so each mould is filled twice.
        foreach (var m in new[] { s.modul1, s.modul2, s.modul1, s.modul2 })
        {
            Scene.Drag(s.spoon.transform.position, m.position);
            Scene.Run(3);
        }

        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        foreach (var m in new[] { s.modul1, s.modul2 })
            Assert.Equal(1.08f, m.Find("Mix7").localScale.y, 3);
    }

    [Fact]
    public void Step4_OvenSetAndBothMouldsBaked()
    {
        var s = StepKit.Setup<Level5GameController, Level5Step4>(out var gc);
        var t = s.transform;
        s.modul1 = StepKit.Node("Mould1", t, -6, -2);
        s.modul2 = StepKit.Node("Mould2", t, 6, -2);
        foreach (var m in new[] { s.modul1, s.modul2 })
        {
            m.Has<DynamicAsset>();
            Scene.Sprite("Mix", m).Has<DynamicAsset>();
            Scene.Add<ParticleSystem>("Steam", m);
        }
        s.oven = StepKit.Node("Oven", t);
        StepKit.Node("Door", s.oven).Has<DynamicAsset>();
        StepKit.Node("TriggleTime", s.oven);
        StepKit.Node("TriggleTemperature", s.oven);
        // The oven light starts hidden.
        Scene.Sprite("light", s.oven).gameObject.SetActive(false);
        var ov = s.ovenPopUp = Scene.OvenPopUp(GameObject.FindGameObjectWithTag("Canvas").transform);
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(7);
        // The time knob is turned first and the temperature knob second. Each gets two drags of
        // (0, -3000) through its EventTriggerListener.
        foreach (var knob in new[] { ov.time, ov.temp })
            for (int i = 0; i < 2; i++)
            {
                knob.GetComponent<EventTriggerListener>().OnDrag(new PointerEventData(null) { delta = new Vector2(0, -3000) });
                Scene.Run(0.2f);
            }
        Scene.Run(12);

        // Unity's overloaded equality makes a destroyed popup compare equal to null.
        Assert.True(ov == null);
        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        foreach (var m in new[] { s.modul1, s.modul2 })
        {
            // Both moulds switch to the baked assets, and their Mix layers end fully shown.
            Assert.Equal("Level5/4/2.png", m.GetComponent<DynamicAsset>().url);
            Assert.Equal("Level5/4/3.png", m.Find("Mix").GetComponent<DynamicAsset>().url);
            Assert.True(m.Find("Mix").GetComponent<SpriteRenderer>().color.a > 0.99f);
        }
    }

    [Fact]
    public void Step5_KnifeCutsTheCakeTopOff()
    {
        var s = StepKit.Setup<Level5GameController, Level5Step5>(out var gc);
        var t = s.transform;
        s.donut = StepKit.Node("Donut", t, 0, -6);
        Scene.Sprite("Line", s.donut).gameObject.SetActive(false);
        // The top piece starts at local (0, 0.5) and ends at the offset checked below.
        var top = StepKit.Node("DonutUp", s.donut, 0, 0.5f);
        s.knifeDragTool = StepKit.Tool("Knife", t, 6, 1);
        // The knife path runs from (-2, 1) to (2, 1), and the drag below ends at the path's far
        // end.
        s.knifePath = StepKit.Path(StepKit.Node("KnifePath", t), new Vector3(-2, 1), new Vector3(2, 1));
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(2);
        Scene.Drag(s.knifeDragTool.transform.position, new Vector3(2, 1), 20);
        Scene.Run(2);

        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        Assert.False(s.donut.Find("Line").gameObject.activeSelf);
        // The top's final local position must be within 1e-4 of (1.1, -0.8, -4.1).
        Assert.True(Vector3.Distance(new Vector3(1.1f, -0.8f, -4.1f), top.localPosition) < 1e-4f);
    }

    [Fact]
    public void Step10_RedCreamLaidOnTheCake()
    {
        var s = StepKit.Setup<Level5GameController, Level5Step10>(out var gc);
        var t = s.transform;
        s.bg2 = Scene.Sprite("Bg2", t);
        s.donut = StepKit.Box("Donut", t);
        s.redCreamDragTool = StepKit.Tool("RedCream", t, 6, 3, s.OnRedCreamHoverDonut, s.donut);
        // The cream tool's own renderer must fade to alpha 0 while its hidden Laid child appears
        // at full alpha.
        var cream = s.redCreamDragTool.Has<SpriteRenderer>();
        var cream2 = Scene.Sprite("Laid", cream.transform);
        cream2.gameObject.SetActive(false);
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(3.5f);
        Scene.Drag(cream.transform.position, s.donut.position);
        Scene.Run(3);

        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        Assert.True(cream2.gameObject.activeSelf);
        Assert.Equal(1f, cream2.color.a);
        Assert.Equal(0f, cream.color.a);
    }

    [Fact]
    public void Step11_CakeReadyToDecorate()
    {
        var s = StepKit.Setup<Level5GameController, Level5Step11>(out var gc);
        // Bg2 starts at y = 9 and must end at the origin.
        s.bg2 = StepKit.Node("Bg2", s.transform, 0, 9);
        s.donut = StepKit.Box("Donut", s.transform, 6, 2);
        var bar = StepKit.DecoraBar(s);

        StepKit.Go(gc);
        Scene.Run(4);

        Assert.True(bar.gameObject.activeSelf);
        Assert.Equal(230f, bar.anchoredPosition.y, 3);
        Assert.Equal(s.decoraBarContent, s.candyIcons.parent);
        Assert.Equal(Vector3.zero, s.bg2.localPosition);
        // The donut's collider must still be enabled after the step runs.
        Assert.True(s.donut.GetComponent<Collider2D>().enabled);
    }
}
