/*
 * Builds a headless Unity scene for the tests and drives input into it. NewWorld clears the shared
 * Host and PluginManager state and creates the main camera. Every input helper turns world points
 * into screen points through Camera.main, so a camera from NewWorld or MainCamera must exist
 * first. Several builders create objects inactive so their fields can be wired before the
 * components start: Canvas and Page activate the result themselves, while OvenPopUp and Game leave
 * that to the caller. Host, PluginManager and the singletons are static and shared, so the
 * assembly attribute runs the tests one at a time.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    /// <summary>
    /// Call this first in each test. It clears what the previous test left in Host and
    /// PluginManager, points both resource and audio lookups at GameManager.ROOT_PATH, and returns
    /// a fresh camera.
    /// </summary>
    public static Camera NewWorld()
    {
        Host.Reset();
        PluginManager.Reset();
        ResManager.Instance.searchPath = AudioManager.Instance.searchPath = GameManager.ROOT_PATH;
        return MainCamera();
    }

    public static Camera MainCamera()
    {
        var cam = new GameObject("Main Camera");
        // The MainCamera tag is what lets Camera.main, which Screen uses, find this camera.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        var camera = cam.AddComponent<Camera>();
        // At z = -10 with orthographic size 5, the view is ten world units tall and centred on the
        // origin.
        camera.orthographic = true;
        camera.orthographicSize = 5;
        return camera;
    }

    public static GameObject Make(string name, Transform parent = null, bool ui = false)
    {
        // UI objects are created with a RectTransform from the start. SetParent with false keeps
        // the child's local position at zero under the parent.
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        // Graphic subclasses such as Image, and RectTransform itself, get a UI object. Add<Image>
        // makes a RectTransform host, while Add<SpriteRenderer> makes a plain one.
        return Make(name, parent, typeof(Graphic).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(RectTransform)).AddComponent<T>();
    }

    public static SpriteRenderer Sprite(string name, Transform parent, float w = 1, float h = 1)
    {
        var sr = Add<SpriteRenderer>(name, parent);
        // The texture is sized at 100 pixels per world unit, the Sprite.Create default, so w = 1,
        // h = 1 gives a 100 by 100 texture and a one-unit sprite pivoted at its centre.
        sr.sprite = UnityEngine.Sprite.Create(new Texture2D((int)(w * 100), (int)(h * 100), TextureFormat.RGBA32, false), new Rect(0, 0, w * 100, h * 100), new Vector2(0.5f, 0.5f));
        return sr;
    }

    public static void Png(string file, int w, int h)
    {
        // Only a 33-byte header is written: a fixed 16-byte prefix, then width and height as
        // big-endian 16-bit values at offsets 18 and 22, and every other byte is zero. For w =
        // 400, b[18] = 1 and b[19] = 144.
        var b = new byte[33];
        new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(b, 0);
        b[18] = (byte)(w >> 8); b[19] = (byte)w; b[22] = (byte)(h >> 8); b[23] = (byte)h;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, b);
    }

    public static OvenPopUpController OvenPopUp(Transform canvas)
    {
        // The popup stays inactive while its fields are assigned; the oven test activates it
        // itself.
        var pop = Make("OvenPopUp", canvas, true);
        pop.SetActive(false);
        var oven = pop.AddComponent<OvenPopUpController>();
        oven.mask = Add<Image>("mask", pop.transform);
        oven.container = Add<RectTransform>("container", pop.transform);
        oven.hand = Add<RectTransform>("hand", oven.container);
        oven.arrow = Add<Image>("arrow", oven.container);
        oven.time = Add<Image>("time", oven.container);
        oven.temp = Add<Image>("temp", oven.container);
        return oven;
    }

    public static Image Button(string name, Transform parent)
    {
        var img = Add<Image>(name, parent);
        img.gameObject.AddComponent<UITouchScale>();
        return img;
    }

    public static TUI Canvas<TUI>() where TUI : BaseGameUIController
    {
        var go = Make("Canvas", null, true);
        go.SetActive(false);
        // The canvas is tagged Canvas and stays inactive until every referenced child exists. It
        // is switched on at the end so TUI starts with all buttons and stars already wired.
        go.tag = "Canvas";
        go.AddComponent<Canvas>();
        var ui = go.AddComponent<TUI>();
        ui.whiteBlock = Add<Image>("whiteBlock", go.transform);
        ui.btnBack = Button("btnBack", go.transform);
        ui.btnNext = Button("btnNext", go.transform);
        ui.btnReset = Button("btnReset", go.transform);
        ui.btnHome = Button("btnHome", go.transform);
        ui.btnSkip = Button("btnSkip", go.transform);
        ui.miniMoreGame = Add<RectTransform>("miniMoreGame", go.transform);
        ui.proBar = Add<ProgressBar>("proBar", go.transform);
        ui.proBar.gameObject.AddComponent<RectTransform>();
        ui.proBar.star1 = Add<Image>("star1", ui.proBar.transform);
        ui.proBar.star2 = Add<Image>("star2", ui.proBar.transform);
        ui.proBar.star3 = Add<Image>("star3", ui.proBar.transform);
        ui.proBar.star4 = Add<Image>("star4", ui.proBar.transform);
        go.SetActive(true);
        return ui;
    }

    public static TPage Page<TPage>(BaseGameUIController ui, BaseGameController gc) where TPage : BasePageManager
    {
        var go = Make("PageManager");
        go.SetActive(false);
        var pm = go.AddComponent<TPage>();
        // Both fields are set by reflection, by name. TPage must therefore expose public instance
        // fields named uiController and gameController; otherwise GetField returns null and
        // SetValue throws.
        typeof(TPage).GetField("uiController").SetValue(pm, ui);
        typeof(TPage).GetField("gameController").SetValue(pm, gc);
        // The game controller is switched on before the page manager, so it is already active when
        // the manager wakes.
        gc.gameObject.SetActive(true);
        go.SetActive(true);
        return pm;
    }

    public static TGame Game<TGame>() where TGame : BaseGameController
    {
        var go = Make("GameController");
        go.SetActive(false);
        var gc = go.AddComponent<TGame>();
        gc.dragTip = Make("dragTip", go.transform).transform;
        gc.mixTip = Make("mixTip", go.transform).transform;
        gc.clickTip = Make("clickTip", go.transform).transform;
        return gc;
    }

    public static T Step<T>(BaseGameController gc, string name = null) where T : BaseStep
    {
        // Without a name, the step object is named after its type. It is always parented under the
        // game controller.
        return Make(name ?? typeof(T).Name, gc.transform).AddComponent<T>();
    }

    public static Vector3 Screen(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    public static void Run(float seconds)
    {
        Host.Run(seconds);
    }

    public static void Tap(Vector3 world)
    {
        // A frame follows each press and each release, so every event is processed before the next
        // one arrives.
        Host.MouseDown(Screen(world));
        Host.Frame();
        Host.MouseUp(Screen(world));
        Host.Frame();
    }

    public static void Drag(Vector3 from, Vector3 to, int frames = 10, bool release = true)
    {
        Host.MouseDown(Screen(from));
        Host.Frame();
        // The loop starts at i = 1, so the first move is already one step along and the last lands
        // exactly on to. With frames = 10 the pointer moves to 0.1, 0.2 … 1.0 of the way. With
        // frames of 0 or less, no move is sent at all.
        for (int i = 1; i <= frames; i++)
        {
            Host.MouseMove(Screen(Vector3.Lerp(from, to, i / (float)frames)));
            Host.Frame();
        }
        // With release = false the pointer is left held down at to.
        if (release)
        {
            Host.MouseUp(Screen(to));
            Host.Frame();
        }
    }

    public static void Click(Component button)
    {
        // The UITouchScale handlers are called directly with an event that has no EventSystem, so
        // no raycast or Button check is involved.
        var touch = button.GetComponent<UITouchScale>();
        touch.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
        touch.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
    }
}
