/*
 * Builds small scene hierarchies for single game steps, drives them with simulated drags and
 * checks the result of each step. StepKit.Setup creates a fresh world, a canvas with the level's
 * UI controller and a game controller, and installs the step under test as step1. Each test then
 * attaches the child nodes and tools that the step reads, counts completions through onComplete,
 * and calls Go to enter the step. The Level 4 tests cover steps 9 to 11. They assert that
 * completion fires exactly once, that the Next button shows, and that the assets or transforms the
 * step changes reach the expected values.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public static class StepKit
{
    /// <summary>
    /// Only Level4GameController gets a Level4UIController, and every other TGame gets a
    /// Level5UIController. For Level 4 the page object is deactivated before Level4PageManager is
    /// added, because Unity defers Awake on inactive objects. Because of that, gameController is
    /// already linked when the object is reactivated, and the component itself stays disabled.
    /// </summary>
    public static T Setup<TGame, T>(out TGame gc) where TGame : BaseGameController where T : BaseStep
    {
        Scene.NewWorld();
        if (typeof(TGame) == typeof(Level4GameController)) Scene.Canvas<Level4UIController>();
        else Scene.Canvas<Level5UIController>();
        gc = Scene.Game<TGame>();
        var step = Scene.Step<T>(gc);
        gc.step1 = step;
        if (gc is Level4GameController l4)
        {
            var pm = Scene.Make("PageManager");
            pm.SetActive(false);
            var m = pm.AddComponent<Level4PageManager>();
            m.enabled = false;
            m.gameController = l4;
            pm.SetActive(true);
        }
        return step;
    }

    /// <summary>
    /// Activates the controller, moves it into step1 with NextStep, and lets the scene run briefly
    /// so the step's entry can play before the test interacts.
    /// </summary>
    public static void Go(BaseGameController gc)
    {
        gc.gameObject.SetActive(true);
        gc.NextStep();
        Scene.Run(1.2f);
    }

    /// <summary>
    /// Creates a child of parent at local position (x, y, 0), so z is always 0.
    /// </summary>
    public static Transform Node(string name, Transform parent, float x = 0, float y = 0)
    {
        var t = Scene.Make(name, parent).transform;
        t.localPosition = new Vector3(x, y, 0);
        return t;
    }

    /// <summary>
    /// Adds a BoxCollider2D so drags and collision triggers can hit the node.
    /// </summary>
    public static Transform Box(string name, Transform parent, float x = 0, float y = 0)
    {
        var t = Node(name, parent, x, y);
        t.Has<BoxCollider2D>();
        return t;
    }

    /// <summary>
    /// Returns the existing component or adds one, so repeated calls never stack duplicates. As an
    /// extension on Component it chains:
    /// Node(...).Has&lt;DynamicAsset&gt;().Has&lt;BreadController&gt;() puts both components on the
    /// same object.
    /// </summary>
    public static T Has<T>(this Component c) where T : Component
    {
        var x = c.GetComponent<T>();
        return x != null ? x : c.gameObject.AddComponent<T>();
    }

    /// <summary>
    /// A SpriteCollisionTriggerTool is added only when onHover is given. In that case target, if
    /// set, becomes the only collider it checks. Without onHover, target is ignored.
    /// </summary>
    public static SpriteDrag Tool(string name, Transform parent, float x, float y, UnityAction<SpriteCollisionTriggerTool> onHover = null, Transform target = null)
    {
        var d = Box(name, parent, x, y).Has<SpriteDrag>();
        if (onHover != null)
        {
            var tool = d.Has<SpriteCollisionTriggerTool>();
            if (target) tool.cols = new[] { target.GetComponent<Collider2D>() };
            tool.onTrigger.AddListener(onHover);
        }
        return d;
    }

    /// <summary>
    /// Replaces any earlier m_Path with the given points, in the order given.
    /// </summary>
    public static PathCollect Path(Transform t, params Vector3[] points)
    {
        var p = t.Has<PathCollect>();
        p.m_Path = points;
        return p;
    }

    /// <summary>
    /// Needs an object tagged Canvas to exist already, which Setup provides. The bar starts
    /// inactive at y = -253, and the step 11 tests expect it to end active at y = 230.
    /// </summary>
    public static RectTransform DecoraBar(BaseStep s)
    {
        var canvas = GameObject.FindGameObjectWithTag("Canvas").transform;
        s.decoraBar = Scene.Add<RectTransform>("DecoraBar", canvas);
        Scene.Add<RectTransform>("Block", s.decoraBar);
        s.decoraBarContent = Scene.Add<RectTransform>("Content", s.decoraBar);
        s.candyIcons = Scene.Add<RectTransform>("Candy", s.decoraBarContent);
        Scene.Add<IconButton>("candy_0", s.candyIcons);
        s.decoraBar.anchoredPosition = new Vector2(0, -253);
        s.decoraBar.gameObject.SetActive(false);
        return s.decoraBar;
    }

    /// <summary>
    /// The numbered children 1 to 5 and the Color child are found by name in the step tests, so
    /// these names must stay as they are.
    /// </summary>
    public static Transform Donut(Transform dish)
    {
        var bread = Node("Bread", dish);
        bread.Has<SpriteRenderer>();
        bread.Has<DynamicAsset>();
        for (int i = 1; i <= 5; i++) Node(i.ToString(), bread).Has<DynamicAsset>().Has<BreadController>();
        Node("Color", bread).Has<SpriteRenderer>().Has<DynamicAsset>();
        return bread;
    }
}

public class Level4StepTests
{
    [Fact]
    public void Step9_SugarPouredThenStirredSmooth()
    {
        var s = StepKit.Setup<Level4GameController, Level4Step9>(out var gc);
        // The sauce1 selection must appear in the mix asset URL asserted at the end.
        gc.selecteBottleName = "sauce1";
        var t = s.transform;
        s.bowl = StepKit.Node("Bowl", t, 0, -3);
        StepKit.Node("jam", s.bowl).Has<DynamicAsset>();
        StepKit.Node("sauce", s.bowl).Has<DynamicAsset>();
        // Sugar starts hidden and is asserted visible after the first drag, then hidden again once
        // stirring is done.
        StepKit.Node("Sugar", s.bowl).gameObject.SetActive(false);
        s.bowlAllSprites = new[] { Scene.Sprite("Batter", s.bowl) };
        s.mix = Scene.Sprite("Mix", s.bowl);
        s.mix.Has<DynamicAsset>();
        s.mix.gameObject.SetActive(false);
        s.griddleSpriteDrag = StepKit.Tool("Griddle", t, 6.5f, 2.5f);
        var griddle = s.griddleSpriteDrag.transform;
        StepKit.Node("Griddle", griddle).gameObject.SetActive(false);
        Scene.Add<ParticleSystem>("Drops", griddle);
        griddle.Has<SpriteDragTool>().onDragMove.AddListener(s.OnGriddleSpriteDragMove);
        s.griddlePath = StepKit.Path(griddle, Vector3.zero, new Vector3(0, -3, 0));
        // Hovering the ice sugar is checked only against the griddle's collider.
        s.iceSuagarDrag = StepKit.Tool("IceSugar", t, 5.8f, -2.5f, s.OnIceSuagarHover, griddle);
        Scene.Add<ParticleSystem>("Pour", s.iceSuagarDrag.transform);
        s.mixTool = StepKit.Tool("Spoon", t, 7, 0);
        s.mixTool.Has<DynamicAsset>();
        s.mixTool.Has<SpriteDragTool>().onDragMove.AddListener(_ => s.OnMixToolMove());
        s.mixTool.gameObject.SetActive(false);
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(3);
        Scene.Drag(new Vector3(0, -2.5f), new Vector3(1, 2.5f));
        Scene.Run(5);
        // The first drag must reveal Sugar in the bowl, the second must hide the griddle, and the
        // third finishes stirring.
        Assert.True(s.bowl.Find("Sugar").gameObject.activeSelf);
        Scene.Drag(new Vector3(1, 2.5f), new Vector3(1, -0.5f), 700);
        Scene.Run(3);
        Assert.False(griddle.gameObject.activeSelf);
        Scene.Drag(Vector3.zero, new Vector3(0, -2), 700);
        Scene.Run(2);

        // Completion must fire once, not once per drag move.
        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        Assert.False(s.bowl.Find("Sugar").gameObject.activeSelf);
        // The mix has faded in to almost full alpha.
        Assert.True(s.mix.color.a > 0.98f);
        Assert.Equal("Level3/7/sauce1/4.png", s.mix.GetComponent<DynamicAsset>().url);
    }

    [Fact]
    public void Step10_DonutDippedInTheBowl()
    {
        var s = StepKit.Setup<Level4GameController, Level4Step10>(out var gc);
        var t = s.transform;
        s.bowl = StepKit.Box("Bowl", t, 5, -1);
        StepKit.Node("Mix", s.bowl).Has<DynamicAsset>();
        s.waterAnim = StepKit.Node("Water", s.bowl).Has<DynamicAsset>().Has<DynamicAssetAnim>();
        // The water animation must not start by itself; only the step may play it.
        s.waterAnim.isAutoPlay = false;
        s.dish = StepKit.Node("Dish", t, 6, 1.5f);
        var bread = StepKit.Donut(s.dish);
        bread.Has<BoxCollider2D>();
        // Dragging the bread starts disabled.
        bread.Has<SpriteDrag>().enabled = false;
        var tool = bread.Has<SpriteCollisionTriggerTool>();
        // The bread's trigger tool tests only the bowl collider, so dropping the bread on the bowl
        // is the only thing that fires OnBreadHoverBowl.
        tool.cols = new[] { s.bowl.GetComponent<Collider2D>() };
        tool.onTrigger.AddListener(s.OnBreadHoverBowl);
        int done = 0;
        s.onComplete = () => done++;

        StepKit.Go(gc);
        Scene.Run(2);
        Scene.Drag(bread.position, s.bowl.position);
        Scene.Run(4);

        Assert.Equal(1, done);
        Assert.True(s.uiController.btnNext.gameObject.activeSelf);
        Assert.Equal("Level3/9/mould1/jam_1.png", bread.Find("Color").GetComponent<DynamicAsset>().url);
        // After the dip the Color layer is fully opaque.
        Assert.Equal(1f, bread.Find("Color").GetComponent<SpriteRenderer>().color.a);
    }

    [Fact]
    public void Step11_DonutReadyToDecorate()
    {
        var s = StepKit.Setup<Level4GameController, Level4Step11>(out var gc);
        s.dish = StepKit.Node("Dish", s.transform, 0, -4);
        var bread = StepKit.Donut(s.dish);
        // Touch starts disabled and is asserted enabled afterwards, so the step must switch it on.
        bread.Has<SpriteTouch>().enabled = false;
        var bar = StepKit.DecoraBar(s);

        StepKit.Go(gc);
        Scene.Run(3);

        Assert.True(bar.gameObject.activeSelf);
        // The bar has moved from its start at y = -253 to y = 230.
        Assert.Equal(230f, bar.anchoredPosition.y, 3);
        Assert.Equal(s.decoraBarContent, s.candyIcons.parent);
        Assert.Equal(1.5f, s.dish.localScale.x, 3);
        Assert.True(bread.GetComponent<SpriteTouch>().enabled);
        // Setup adds no PolygonCollider2D, so the step must have created one.
        Assert.NotNull(bread.GetComponent<PolygonCollider2D>());
    }
}
