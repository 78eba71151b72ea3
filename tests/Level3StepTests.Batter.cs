/*
 * Covers the first batter steps of Level 3: adding ingredients to a mixing bowl, pouring the
 * batter into five small bowls, and dyeing chosen bowls from a bottle list. Each test builds its
 * own objects in a fresh world, sets the step as the Level3GameController's step1 and calls
 * NextStep. It then drags tools or UI items onto targets, waiting between drags. Drops are
 * detected by trigger tools whose collider lists point at the bowl or small bowls, so each drop
 * position has to land inside one of those colliders.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public partial class Level3StepTests
{
    [Fact]
    public void Level3Step1_YeastSaltButterEggsMilkVanillaSugarAdded()
    {
        Scene.NewWorld();
        var ui = Scene.Canvas<Level3UIController>();
        var gc = Scene.Game<Level3GameController>();
        var s = Scene.Step<Level3Step1>(gc);
        gc.step1 = s;
        s.bowl = Scene.Make("Bowl", s.transform).transform;
        s.bowl.localPosition = new Vector3(0, -2, 0);
        var bowl = s.bowl.gameObject.AddComponent<CircleCollider2D>();
        // In creates a hidden sprite under the bowl for one ingredient; the final asserts check
        // that some of them became visible.
        SpriteRenderer In(string n) { var sr = Scene.Sprite(n, s.bowl); sr.gameObject.SetActive(false); return sr; }
        // Tool builds one draggable ingredient: a sprite at local x with a box collider and a
        // DynamicAsset, three children c0 to c2 with a ParticleSystem on c0, a SpriteDrag, and a
        // trigger tool that tests only against the bowl's collider and calls h on contact.
        SpriteDrag Tool(string n, Transform p, float x, UnityEngine.Events.UnityAction<SpriteCollisionTriggerTool> h)
        {
            var sr = Scene.Sprite(n, p);
            sr.transform.localPosition = new Vector3(x, 0, 0);
            sr.gameObject.AddComponent<BoxCollider2D>();
            sr.gameObject.AddComponent<DynamicAsset>();
            for (int i = 0; i < 3; i++) Scene.Make("c" + i, sr.transform);
            sr.transform.GetChild(0).gameObject.AddComponent<ParticleSystem>();
            var d = sr.gameObject.AddComponent<SpriteDrag>();
            var t = sr.gameObject.AddComponent<SpriteCollisionTriggerTool>();
            t.cols = new Collider2D[] { bowl };
            t.onTrigger.AddListener(h);
            return d;
        }
        var top = Scene.Make("Top", s.transform).transform;
        top.localPosition = new Vector3(0, 2.5f, 0);
        s.yeastSpriteDrager = Tool("Yeast", top, -1.18f, s.OnYeastHoverCollider);
        s.saltSpriteDrager = Tool("Salt", top, 1.46f, s.OnSaltHoverCollider);
        s.bowlYeast = In("yeast");
        s.bowlSalt = In("salt");
        s.buterPlate = Scene.Make("ButterPlate", top).transform;
        s.eggPlate = Scene.Make("EggPlate", top).transform;
        s.butterDrager = Tool("Butter", s.buterPlate, 0, s.OnButterHover);
        s.butterParticle = Scene.Add<ParticleSystem>("bp", s.bowl);
        s.bowlButter = In("butter").transform;
        // Both eggs share OnEggHover, and bowlEggs lists the matching bowl sprites in the same
        // order.
        s.eggs = new[] { Tool("Egg1", s.eggPlate, -0.6f, s.OnEggHover), Tool("Egg2", s.eggPlate, 0.6f, s.OnEggHover) };
        s.bowlEggs = new[] { In("egg1").gameObject, In("egg2").gameObject };
        // The butter and egg plates and the milk, vanilla and sugar tools start hidden, so only
        // yeast and salt can be dragged at the start.
        s.buterPlate.gameObject.SetActive(false);
        s.eggPlate.gameObject.SetActive(false);
        s.milk = Tool("Milk", top, -1.89f, s.OnMilkHover);
        s.vanilla = Tool("Vanilla", top, 0, s.OnVanillaHover);
        s.sugar = Tool("Sugar", top, 1.95f, s.OnSugarHover);
        foreach (var d in new[] { s.milk, s.vanilla, s.sugar }) d.gameObject.SetActive(false);
        s.bowlMilk = In("milk");
        s.bowlVanilla = In("vanilla");
        s.bowlSugar = In("sugar");
        bool done = false;
        s.onComplete = () => done = true;
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(3);
        // Nine drags in order, each followed by its own wait in seconds: yeast twice (4.5 then 4),
        // then salt, butter, first egg, second egg, milk, vanilla and sugar. The list order is the
        // order in which the step is expected to accept them.
        foreach (var (d, t) in new[] { (s.yeastSpriteDrager, 4.5f), (s.yeastSpriteDrager, 4), (s.saltSpriteDrager, 6),
            (s.butterDrager, 3), (s.eggs[0], 1.5f), (s.eggs[1], 3.5f), (s.milk, 5.5f), (s.vanilla, 5), (s.sugar, 6.5f) })
        {
            Scene.Drag(d.transform.position, s.bowl.position);
            Scene.Run(t);
        }
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        // Alpha is compared to two decimal places, so a fade that ends at 1 passes.
        Assert.Equal(1f, s.bowlYeast.color.a, 2);
        Assert.True(s.bowlEggs[1].activeSelf);
        Assert.Equal(1f, s.bowlSugar.color.a, 2);
    }

    [Fact]
    public void Level3Step3_BatterPouredIntoFiveSmallBowls()
    {
        Scene.NewWorld();
        var ui = Scene.Canvas<Level3UIController>();
        var gc = Scene.Game<Level3GameController>();
        var s = Scene.Step<Level3Step3>(gc);
        gc.step1 = s;
        s.smallParticle = Scene.Add<ParticleSystem>("sp", s.transform);
        s.smallBowlContainer = Scene.Make("SmallBowls", s.transform).transform;
        var cols = new Collider2D[5];
        // Small bowls sit at local x -4, -2, 0, 2 and 4 (x = -4 + 2i), each with a Mix child
        // scaled to zero that a pour is expected to grow.
        for (int i = 0; i < 5; i++)
        {
            cols[i] = Scene.Add<CircleCollider2D>("Bowl" + i, s.smallBowlContainer);
            cols[i].transform.localPosition = new Vector3(-4 + 2 * i, -2, 0);
            Scene.Make("Mix", cols[i].transform).transform.localScale = Vector3.zero;
        }
        var big = Scene.Sprite("MixedBowl", s.transform);
        big.transform.localPosition = new Vector3(0, 2.5f, 0);
        big.gameObject.AddComponent<BoxCollider2D>();
        Scene.Make("water", big.transform).SetActive(false);
        Scene.Make("Mix7", big.transform);
        s.mixedBowlDragerTool = big.gameObject.AddComponent<SpriteDrag>();
        var tool = big.gameObject.AddComponent<SpriteCollisionTriggerTool>();
        // The big bowl's trigger tests against all five small bowl colliders, and OnHoverSmallBowl
        // handles whichever one it touches.
        tool.cols = cols;
        tool.onTrigger.AddListener(s.OnHoverSmallBowl);
        bool done = false;
        s.onComplete = () => done = true;
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(4);
        // Bowls are filled from right to left, index 4 (x = 4) down to 0, and the drag hint must
        // be showing before every pour.
        for (int i = 4; i >= 0; i--)
        {
            Assert.True(gc.dragTip.gameObject.activeSelf);
            Scene.Drag(big.transform.position, cols[i].transform.position);
            // Only on the first pour, frames are stepped one at a time until the pour particle
            // plays, then 0.45 s more. The big bowl's z angle must then lie between 0 and 1
            // degree.
            if (i == 4)
            {
                while (!s.smallParticle.isPlaying) Host.Frame();
                Scene.Run(0.45f);
                Assert.InRange(big.transform.localEulerAngles.z, 0f, 1f);
            }
            Scene.Run(6);
            // After each pour that bowl's Mix must reach an x scale of 0.7, to two decimal places.
            Assert.Equal(0.7f, s.smallBowlContainer.GetChild(i).Find("Mix").localScale.x, 2);
        }
        Assert.True(done);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        // No Collider2D may remain under the small bowls once all five are filled.
        Assert.Null(s.smallBowlContainer.GetComponentInChildren<Collider2D>());
    }

    [Fact]
    public void Level3Step4_BowlsDyedFromTheBottleList()
    {
        Scene.NewWorld();
        var ui = Scene.Canvas<Level3UIController>();
        var gc = Scene.Game<Level3GameController>();
        var s = Scene.Step<Level3Step4>(gc);
        gc.step1 = s;
        Host.RegisterResource("CCATS1072/BlockLayer2", Scene.Make("BlockLayer2").AddComponent<BlockLayer>().gameObject);
        s.smallBowlContainer = Scene.Make("SmallBowls", s.transform).transform;
        for (int i = 0; i < 5; i++)
        {
            var b = Scene.Add<CircleCollider2D>("Bowl" + i, s.smallBowlContainer);
            b.transform.localPosition = new Vector3(-4 + 2 * i, -2, 0);
            Scene.Sprite("Mix3", b.transform).gameObject.AddComponent<DynamicAsset>();
            Scene.Make("Mix2", b.transform).AddComponent<DynamicAsset>();
        }
        s.colorDrop = Scene.Make("ColorDrop", s.transform).AddComponent<DynamicAsset>();
        s.colorBottleList = Scene.Add<RectTransform>("BottleList", ui.transform);
        s.colorBottleList.gameObject.AddComponent<GraphicRaycaster>();
        // Bottles 1 to 6 sit at local x -3 to 2 (x = -4 + i). Each one reports hovering through
        // OnBottleHover and drag end through OnBottleDragEnd.
        for (int i = 1; i <= 6; i++)
        {
            var bottle = Scene.Make("Bottle" + i, s.colorBottleList, true);
            bottle.transform.localPosition = new Vector3(-4 + i, 3, 0);
            var drag = bottle.AddComponent<UGUIDrag>();
            drag.onDragEnd.AddListener(s.OnBottleDragEnd);
            bottle.AddComponent<UGUICollisionTriggerTool>().onTrigger.AddListener(s.OnBottleHover);
        }
        gc.gameObject.SetActive(true);

        gc.NextStep();
        Scene.Run(3.5f);
        // Bottle 2 goes to bowl index 0 and bottle 5 to bowl index 3. selectedColors therefore
        // records "2" and "5" at those indices and empty strings for the three undyed bowls.
        foreach (var (bottle, bowl) in new[] { (2, 0), (5, 3) })
        {
            Assert.True(gc.dragTip.gameObject.activeSelf);
            var drag = s.colorBottleList.Find("Bottle" + bottle).GetComponent<UGUIDrag>();
            drag.OnBeginDrag(new PointerEventData(null) { position = Scene.Screen(drag.transform.position) });
            drag.OnDrag(new PointerEventData(null) { position = Scene.Screen(s.smallBowlContainer.GetChild(bowl).position) });
            Scene.Run(3.5f);
        }
        Assert.Equal(new[] { "2", "", "", "5", "" }, gc.selectedColors);
        Assert.True(ui.btnNext.gameObject.activeSelf);
        // The dyed url combines bottle number and bowl number: bottle 5 on the fourth bowl (index
        // 3) gives mixture5_4.
        Assert.Equal("Level3/4/mixture5_4.png", s.smallBowlContainer.GetChild(3).Find("Mix3").GetComponent<DynamicAsset>().url);
    }
}
