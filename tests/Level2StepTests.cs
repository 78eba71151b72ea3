/*
 * Drives three Level 2 steps end to end. Each test builds the step's scene objects by hand, makes
 * the step the Level2GameController's step1 and calls NextStep. It then sends drags, taps and
 * clicks, letting scene time run between them. Completion is recorded through the step's
 * onComplete callback, and each test ends by checking that it fired or that the UI's next button
 * shows. Step9Scene is a separate internal static builder that returns the Step 9 objects through
 * out parameters, so its setup can be reused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class Level2StepTests
{
    [Fact]
    public void Level2Step7_FiveColoursPouredThenBlended()
    {
        Scene.NewWorld();
        var ui = Scene.Canvas<Level2UIController>();
        var gc = Scene.Game<Level2GameController>();
        var s = Scene.Step<Level2Step7>(gc);
        gc.step1 = s;
        s.cupList = Scene.Add<RectTransform>("CupList", ui.transform);
        s.cupList.gameObject.AddComponent<GraphicRaycaster>();
        s.bowl = Scene.Make("Bowl", s.transform).transform;
        s.bowl.gameObject.AddComponent<CircleCollider2D>().radius = 1.5f;
        var colors = Scene.Make("Colors", s.bowl).transform;
        s.water = Scene.Make("Water", s.transform).transform;
        Scene.Sprite("w", s.water);
        s.bowlColors = new Color[6];
        // Cups 1 to 5 sit at local x -2, -1, 0, 1 and 2 (x = -3 + i), each with a drag handler and
        // a trigger that calls OnCupHoverBowl. A hidden sprite named after each cup is added under
        // Colors, giving five colour layers in the bowl.
        for (int i = 1; i <= 5; i++)
        {
            var cup = Scene.Make("cup" + i, s.cupList, true);
            cup.transform.localPosition = new Vector3(-3 + i, 3, 0);
            Scene.Make("CupColor", cup.transform, true);
            Scene.Make("pos", cup.transform, true);
            cup.AddComponent<UGUIDrag>();
            cup.AddComponent<UGUICollisionTriggerTool>().onTrigger.AddListener(s.OnCupHoverBowl);
            Scene.Sprite(cup.name, colors).gameObject.SetActive(false);
        }
        var mix = Scene.Sprite("Blender", s.transform);
        mix.transform.position = new Vector3(5, -1, 0);
        mix.gameObject.AddComponent<BoxCollider2D>();
        mix.gameObject.AddComponent<DynamicAsset>();
        s.mixTool = mix.gameObject.AddComponent<SpriteDrag>();
        mix.gameObject.AddComponent<SpriteDragTool>().onDragMove.AddListener(t => s.OnMixToolHover());
        s.mixs = new SpriteRenderer[6];
        for (int i = 0; i < 6; i++) s.mixs[i] = Scene.Sprite("mix" + i, s.bowl);
        // Passing true includes the five inactive colour sprites, so bowlAllSprites holds them
        // even though none is showing yet.
        s.bowlAllSprites = colors.GetComponentsInChildren<SpriteRenderer>(true);
        bool done = false;
        s.onComplete = () => done = true;
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(3);
        // Each cup is dragged by calling the UGUIDrag handlers directly with screen positions. The
        // begin event is at the cup's own position, then a move lands on the bowl's centre, inside
        // its circle collider of radius 1.5.
        for (int i = 0; i < 5; i++)
        {
            var cup = s.cupList.GetChild(i).GetComponent<UGUIDrag>();
            cup.OnBeginDrag(new PointerEventData(null) { position = Scene.Screen(cup.transform.position) });
            cup.OnDrag(new PointerEventData(null) { position = Scene.Screen(s.bowl.position) });
            Scene.Run(6);
        }
        // Without the includeInactive flag only active renderers are counted, so 5 means every
        // poured cup's colour layer was switched on.
        Assert.Equal(5, colors.GetComponentsInChildren<SpriteRenderer>().Length);
        Assert.False(s.cupList.gameObject.activeSelf);
        Scene.Run(3);
        Assert.True(gc.mixTip.gameObject.activeSelf);
        // The blender drag runs from just below the bowl's centre up and to the right, and the
        // progress bar must be hidden once it ends.
        Scene.Drag(new Vector3(0, -1, 0), new Vector3(1, -0.5f, 0), 700);
        Assert.False(ui.proBar.gameObject.activeSelf);
        Scene.Run(2);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
    }

    [Fact]
    public void Level2Step8_DonutDippedInTheBowl()
    {
        Scene.NewWorld();
        var ui = Scene.Canvas<Level2UIController>();
        var gc = Scene.Game<Level2GameController>();
        // The shape name chosen here feeds the url checked at the end, Level2/9/heart_mix.png.
        gc.selectedShapeName = "heart";
        var s = Scene.Step<Level2Step8>(gc);
        gc.step1 = s;
        s.bowl = Scene.Make("Bowl", s.transform).transform;
        s.bowl.localPosition = new Vector3(-2, -1, 0);
        s.bling = Scene.Make("Bling", s.transform);
        s.bling.SetActive(false);
        var food = Scene.Sprite("Food", s.transform);
        s.food = food.transform;
        s.food.localPosition = new Vector3(6, 0, 0);
        food.gameObject.AddComponent<DynamicAsset>();
        food.gameObject.AddComponent<BoxCollider2D>();
        food.gameObject.AddComponent<SpriteTouch>().onTouch.AddListener(s.OnMouseDownFood);
        var mixed = Scene.Sprite("Mix", s.food);
        mixed.gameObject.AddComponent<DynamicAsset>();
        mixed.gameObject.SetActive(false);
        bool done = false;
        s.onComplete = () => done = true;
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(2.5f);
        // The drag hint must be visible before the tap and hidden straight after it, with no wait
        // in between.
        Assert.True(gc.dragTip.gameObject.activeSelf);
        Scene.Tap(s.food.position);
        Assert.False(gc.dragTip.gameObject.activeSelf);
        Scene.Run(4);
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        Assert.True(mixed.gameObject.activeSelf);
        Assert.Equal("Level2/9/heart_mix.png", mixed.GetComponent<DynamicAsset>().url);
        // The bowl is expected to be hidden once the dipping has finished.
        Assert.False(s.bowl.gameObject.activeSelf);
    }

    /// <summary>
    /// Builds the Step 9 scene: food with a Mix topping whose SpriteTouch starts disabled and
    /// routes taps to OnMouseDownContainer, a painter, and a decoration bar nested as DecoraBar,
    /// Content and Candy holding one candy_2 icon. The caller must still activate the game
    /// controller and call NextStep.
    /// </summary>
    internal static Level2Step9 Step9Scene(out Level2UIController ui, out Level2GameController gc, out IconButton candy)
    {
        ui = Scene.Canvas<Level2UIController>();
        gc = Scene.Game<Level2GameController>();
        var s = Scene.Step<Level2Step9>(gc);
        gc.step1 = s;
        s.food = Scene.Sprite("Food", s.transform).transform;
        s.food.gameObject.AddComponent<DynamicAsset>();
        var top = Scene.Sprite("Mix", s.food);
        top.gameObject.AddComponent<DynamicAsset>();
        top.gameObject.AddComponent<SpriteTouch>().enabled = false;
        top.GetComponent<SpriteTouch>().onTouch.AddListener(s.OnMouseDownContainer);
        s.painter = Scene.Make("Painter", s.transform).AddComponent<RenderTexturePainter>();
        s.decoraBar = Scene.Add<RectTransform>("DecoraBar", ui.transform);
        Scene.Make("Block", s.decoraBar, true);
        s.decoraBarContent = Scene.Add<RectTransform>("Content", s.decoraBar);
        s.candyIcons = Scene.Add<RectTransform>("Candy", s.decoraBarContent);
        candy = Scene.Add<Image>("candy_2", s.candyIcons).gameObject.AddComponent<IconButton>();
        candy.id = "candy_2";
        return s;
    }

    [Fact]
    public void Level2Step9_DecorateTheDippedDonut()
    {
        Scene.NewWorld();
        var s = Step9Scene(out var ui, out var gc, out var icon);
        var top = s.food.GetChild(0);
        // The decoration bar starts hidden so the test can check that the step shows it.
        s.decoraBar.gameObject.SetActive(false);
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(2.5f);
        // No shape name is set in this test, and the topping url is expected to use star.
        Assert.Equal("Level2/9/star_mix.png", top.GetComponent<DynamicAsset>().url);
        Assert.True(s.decoraBar.gameObject.activeSelf);
        // Clicking the icon selects the candy and shows the click hint; the tap on the topping
        // must then hide it.
        icon.OnPointerClick(new PointerEventData(null));
        Assert.True(gc.clickTip.gameObject.activeSelf);
        Scene.Tap(top.transform.position);
        Scene.Run(0.5f);
        Assert.False(gc.clickTip.gameObject.activeSelf);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        Assert.True(ui.btnReset.gameObject.activeSelf);
    }
}
