/*
 * Tests single runtime components in isolation: sprite dragging and collision triggers, a
 * drag-move tool, DynamicAsset loading from files and atlas frames, ResManager's handling of
 * missing files, AudioManager music channels, SceneLoading timing and removal, and the eat painter
 * with its completion checker. TempAssets points the host and both managers at a new temporary
 * folder with the searchPath prefix, so asset urls in the tests are relative to that subfolder.
 * Time advances with Host.Frame for single frames and Scene.Run for simulated seconds.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StudioTests
{
    /// <summary>
    /// Returns the prefixed subfolder, because with searchPath "CCATS1072/" a url such as "a.png"
    /// resolves to a file there; the UI folder is created for the atlas test.
    /// </summary>
    static string TempAssets()
    {
        var dir = Path.Combine(Path.GetTempPath(), "donut-sa-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "CCATS1072", "UI"));
        Host.streamingAssetsPath = dir;
        ResManager.Instance.searchPath = "CCATS1072/";
        AudioManager.Instance.searchPath = "CCATS1072/";
        return Path.Combine(dir, "CCATS1072");
    }

    /// <summary>
    /// The BoxCollider2D lets pointer input hit the sprite, which SpriteDrag needs before it can be
    /// dragged.
    /// </summary>
    static SpriteDrag Tool(Vector3 at)
    {
        var sr = Scene.Sprite("tool", null);
        sr.transform.position = at;
        sr.gameObject.AddComponent<BoxCollider2D>();
        return sr.gameObject.AddComponent<SpriteDrag>();
    }

    [Fact]
    public void DraggedSpriteTriggersOnceUntilResetAndGoesBackWhenReleasedElsewhere()
    {
        Scene.NewWorld();
        // The bowl sits at x 3 and the tool at x -3, so the drag below crosses 6 units.
        var bowl = Scene.Make("bowl").AddComponent<BoxCollider2D>();
        bowl.transform.position = new Vector3(3, 0, 0);
        var drag = Tool(new Vector3(-3, 0, 0));
        var trigger = drag.gameObject.AddComponent<SpriteCollisionTriggerTool>();
        trigger.cols = new Collider2D[] { bowl };
        trigger.tips = Scene.Make("tips").transform;
        int hits = 0, back = 0;
        trigger.onTrigger.AddListener(t => hits++);
        drag.OnTweenBackAction += d => back++;
        // One frame lets the new components run before any input arrives.
        Host.Frame();

        // Ten held steps onto the bowl fire onTrigger once, record the bowl as the hovered
        // collider and hide the tips object.
        Scene.Drag(new Vector3(-3, 0, 0), new Vector3(3, 0, 0), 10, false);
        Assert.Equal(1, hits);
        Assert.Same(bowl, trigger.hoverCollider2D);
        Assert.False(trigger.tips.gameObject.activeSelf);
        // Moving again over the bowl adds no hit; after Reset the next frame over the bowl fires
        // again, so hits goes 1, 1, 2.
        Host.MouseMove(Scene.Screen(new Vector3(3.2f, 0.1f, 0)));
        Host.Frame();
        Assert.Equal(1, hits);
        trigger.Reset();
        Host.MouseMove(Scene.Screen(new Vector3(3, 0, 0)));
        Host.Frame();
        Assert.Equal(2, hits);
        Host.MouseUp(Scene.Screen(new Vector3(3, 0, 0)));
        Scene.Run(0.6f);

        // A drop at (0, 3), away from the bowl, fires nothing; 0.6 s later OnTweenBackAction has
        // run twice, counting the earlier release over the bowl, and the tool is back at (-3, 0).
        Scene.Drag(new Vector3(-3, 0, 0), new Vector3(0, 3, 0));
        Assert.Equal(2, hits);
        Scene.Run(0.6f);
        Assert.Equal(2, back);
        Assert.Equal(-3f, drag.transform.position.x, 3);
        Assert.Equal(0f, drag.transform.position.y, 3);

        // Grabbing the tool 0.1 s into its tween back and dropping it elsewhere still returns it
        // to (-3, 0), not to the point where it was caught.
        Scene.Drag(new Vector3(-3, 0, 0), new Vector3(0, 3, 0));
        Scene.Run(0.1f);
        Scene.Drag(drag.transform.position, new Vector3(0, -3, 0));
        Scene.Run(0.6f);
        Assert.Equal(-3f, drag.transform.position.x, 3);
        Assert.Equal(0f, drag.transform.position.y, 3);
    }

    [Fact]
    public void StirringToolFiresEachFrameItMovesOnlyWhileDragged()
    {
        Scene.NewWorld();
        var drag = Tool(Vector3.zero);
        var stir = drag.gameObject.AddComponent<SpriteDragTool>();
        int moves = 0;
        stir.onDragMove.AddListener(t => moves++);
        Host.Frame();

        // Eight held steps fire onDragMove eight times; a frame without movement adds none, and
        // moves after release add none either.
        Scene.Drag(Vector3.zero, new Vector3(2, 1, 0), 8, false);
        Assert.Equal(8, moves);
        Host.Frame();
        Assert.Equal(8, moves);
        Host.MouseUp(Scene.Screen(new Vector3(2, 1, 0)));
        Host.Frame();
        Host.MouseMove(Scene.Screen(new Vector3(0, 2, 0)));
        Scene.Run(0.5f);
        Assert.Equal(8, moves);
    }

    [Fact]
    public void DynamicAssetsLoadOnLaterFramesAndReloadWhenTheUrlChanges()
    {
        Scene.NewWorld();
        var root = TempAssets();
        // a.png is 40x20 and b.png is 10x30, so width and height identify which file each renderer
        // shows.
        Scene.Png(Path.Combine(root, "a.png"), 40, 20);
        Scene.Png(Path.Combine(root, "b.png"), 10, 30);
        var one = Scene.Sprite("one", null).gameObject.AddComponent<DynamicAsset>();
        var two = Scene.Add<UnityEngine.UI.Image>("two").gameObject.AddComponent<DynamicAsset>();
        // a.png is already cached before Init while b.png is not, and both still finish within 0.2
        // s.
        ResManager.Instance.LoadAsset(new ResManager.Asset("a.png", ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets), null);
        Host.Frame();
        one.url = "a.png";
        two.url = "b.png";
        int done = 0, inited = 0;
        // Init's callback waits for later frames, so done is still 0 right after the call; with an
        // empty array it runs at once, taking done to 2.
        DynamicAsset.Init(new[] { one, two }, () => done++);
        Assert.Equal(0, done);
        Scene.Run(0.2f);
        Assert.Equal(1, done);
        Assert.Equal(40, one.GetComponent<SpriteRenderer>().sprite.texture.width);
        Assert.Equal(30, two.GetComponent<UnityEngine.UI.Image>().sprite.texture.height);

        // Changing the url reloads on a later frame and fires onInited once, giving width 10; an
        // empty url clears the sprite at once.
        one.onInited.AddListener(() => inited++);
        one.url = "b.png";
        Scene.Run(0.1f);
        Assert.Equal(1, inited);
        Assert.Equal(10, one.GetComponent<SpriteRenderer>().sprite.texture.width);
        one.url = "";
        Assert.Null(one.GetComponent<SpriteRenderer>().sprite);

        DynamicAsset.Init(new DynamicAsset[0], () => done++);
        Assert.Equal(2, done);
    }

    [Fact]
    public void AtlasFramesAreFoundByNameAndMissingFilesLoadBlank()
    {
        Scene.NewWorld();
        var root = TempAssets();
        Scene.Png(Path.Combine(root, "UI", "Comm.png"), 64, 64);
        File.WriteAllText(Path.Combine(root, "UI", "Comm.xml"),
            "<TextureAtlas imagePath=\"Comm.png\"><SubTexture name=\"exit\" x=\"0\" y=\"0\" width=\"32\" height=\"16\"/>" +
            "<SubTexture name=\"start_over\" x=\"32\" y=\"16\" width=\"20\" height=\"24\"/></TextureAtlas>");
        var tip = Scene.Sprite("tip", null).gameObject.AddComponent<DynamicAsset>();
        // start_over is the 20x24 frame at (32, 16) in the 64x64 sheet, and the sprite rect takes
        // that size.
        tip.url = "UI/Comm.xml";
        tip.frameName = "start_over";
        DynamicAsset.Init(new[] { tip }, null);
        Scene.Run(0.1f);
        var rect = tip.GetComponent<SpriteRenderer>().sprite.rect;
        Assert.Equal(20f, rect.width);
        Assert.Equal(24f, rect.height);

        ResManager.Asset missing = null;
        // A missing file still completes with a blank texture 8 pixels wide and logs an Error
        // naming the file; the asset stays cached until Dispose removes it from GetAsset.
        ResManager.Instance.LoadAsset(new ResManager.Asset("nothing.png", ResManager.AssetType.Texture2D, ResManager.AssetPath.StreamingAssets), a => missing = a);
        Scene.Run(0.1f);
        Assert.Equal(8, missing.texture.width);
        Assert.Contains(Host.log, l => l.StartsWith("Error") && l.Contains("nothing.png"));
        Assert.Same(missing, ResManager.Instance.GetAsset("nothing.png", ResManager.AssetPath.StreamingAssets));
        missing.Dispose();
        Assert.Null(ResManager.Instance.GetAsset("nothing.png", ResManager.AssetPath.StreamingAssets));
    }

    [Fact]
    public void MusicChannelsStopByTheirPath()
    {
        Scene.NewWorld();
        TempAssets();
        Host.RegisterResource("CCATS1072/Sounds/Mix", new AudioClip("Mix", 1f));
        Host.RegisterResource("CCATS1072/Sounds/Fry", new AudioClip("Fry", 1f));
        // Mix and Fry are registered but None is not; stopping by path stops only Mix's source,
        // leaving Fry as the single source still playing after 2 s.
        AudioManager.Instance.PlayMusic("Sounds/Mix", 1, true);
        AudioManager.Instance.PlayMusic("Sounds/Fry", 1, true);
        AudioManager.Instance.PlayMusic("Sounds/None", 1, true);
        AudioManager.Instance.StopMusicByPath("Sounds/Mix");
        Scene.Run(2f);
        var playing = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();
        Assert.Equal(new[] { "Fry" }, playing);
    }

    [Fact]
    public void SceneLoadingLoadsTheSceneAfterItsTimeAndFiresOnRemoved()
    {
        Scene.NewWorld();
        bool built = false, removed = false;
        Host.RegisterScene("CCATS1072_Level2", () => built = true);
        // With a 0.5 s delay the scene is not built at 0.3 s but is by 0.7 s; OnRemoved fires one
        // frame after Remove, current is cleared, and the component compares equal to null once
        // destroyed.
        var loading = SceneLoading.Create("CCATS1072_Level2", 0.5f);
        Scene.Run(0.3f);
        Assert.False(built);
        Scene.Run(0.4f);
        Assert.True(built);
        Assert.Equal("CCATS1072_Level2", SceneLoading.currSceneName);
        Assert.Same(loading, SceneLoading.current);
        loading.OnRemoved += l => removed = true;
        loading.Remove();
        Host.Frame();
        Assert.True(removed);
        Assert.Null(SceneLoading.current);
        Assert.True(loading == null);
    }

    [Fact]
    public void EatPainterAndCheckerCountBitesOverTheFoodAndResetToZero()
    {
        Scene.NewWorld();
        // Pixel i maps to x = i % 200 - 100 and y = i / 200 - 100, giving a gray disc of radius 80
        // around (100, 100); i = 0 gives (-100, -100), squared distance 20000 above 6400, so
        // clear.
        var food = new Texture2D(200, 200, TextureFormat.RGBA32, false);
        var pixels = new Color[200 * 200];
        for (int i = 0; i < pixels.Length; i++)
        {
            int x = i % 200 - 100, y = i / 200 - 100;
            pixels[i] = x * x + y * y < 80 * 80 ? Color.gray : Color.clear;
        }
        food.SetPixels(pixels);
        food.Apply();
        var go = Scene.Make("eatPainter");
        go.AddComponent<MeshFilter>();
        var painter = go.AddComponent<RenderTexturePainter>();
        var check = go.AddComponent<PaintCompleteChecker>();
        painter.useSourceTexSize = true;
        painter.sourceTexture = food;
        // Init runs first because the checker is set up from the painter's penTex and brushScale.
        painter.Init();
        check.canResetData = true;
        check.SetDataByTexture(food, painter.penTex, painter.brushScale);

        Vector3 centre = Scene.Screen(Vector3.zero);
        // One click at screen centre clears that canvas pixel and brings progress between 0.1 and
        // 0.5; a 9x9 grid from -1 to 1 in 0.25 steps then pushes it past 0.9, and Reset with
        // canResetData returns it to 0 so a new click counts again.
        painter.ClickDraw(centre, null, null, painter.brushScale);
        check.ClickDraw(centre);
        Assert.Equal(0f, painter.canvasTexture.GetPixel(100, 100).a);
        Assert.InRange(check.Progress, 0.1f, 0.5f);
        for (float x = -1; x <= 1; x += 0.25f)
            for (float y = -1; y <= 1; y += 0.25f)
            {
                var p = Scene.Screen(new Vector3(x, y, 0));
                painter.ClickDraw(p, null, null, painter.brushScale);
                check.ClickDraw(p);
            }
        Assert.True(check.Progress > 0.9f);
        check.Reset();
        Assert.Equal(0f, check.Progress);
        check.ClickDraw(centre);
        Assert.True(check.Progress > 0f);
    }
}
