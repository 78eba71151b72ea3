// The host's part for the first scene: builds the launch scene as Unity would load it, registers the home scene,
// runs frames and prints what happens.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        Host.Reset();
        foreach (var path in new[] { "VO/My Sweet Donut Shop", "Sounds/Window pop up" })
            Host.RegisterResource(GameManager.ROOT_PATH + path, new AudioClip(path, 1f));
        // The home scene is only built when the host loads it under this name, so its camera,
        // canvas and managers do not exist before that.
        Host.RegisterScene("SOLTEVAN1072_HomePage", BuildHome);
        BuildLaunch();
        Print("launch scene built: LaunchManager with cat and catWord, a camera");

        // Each flag makes its message print once, and introDone also ends the loop.
        bool networkAnswered = false, splashDone = false, atlasLoaded = false, introDone = false;
        // These are read cursors into the host's lists: each frame prints only the entries added
        // since the last frame. For example, with scenes at 2 and a third scene loaded, only index
        // 2 is printed and scenes becomes 3.
        int scenes = 0, sounds = 0, logs = 0;
        var launch = UnityEngine.Object.FindObjectOfType<LaunchManager>();
        // The loop stops once 12 seconds of unscaled time have passed or the home intro has
        // finished, and the return value tells which happened.
        while (Time.unscaledTime < 12f && !introDone)
        {
            Host.Frame();
            // The cat's x scale rising above zero is taken as the sign that the network check has
            // answered and the splash tweens have begun. The bool test on launch is false once the
            // LaunchManager object is destroyed.
            if (!networkAnswered && launch && launch.cat.localScale.x > 0f)
            {
                networkAnswered = true;
                Print("network check answered (available: " + PluginManager.netAvailable + "), splash tweens start");
            }
            // catWord reaching a y scale of 1 is taken as the end of the splash tweens.
            if (!splashDone && launch && launch.catWord.localScale.y >= 1f)
            {
                splashDone = true;
                Print("splash tweens ended: cat scaled to " + launch.cat.localScale.x + ", word shown");
            }
            // This polls ResManager every frame. GetAsset gives null until the atlas is loaded,
            // and the flag then stops the polling.
            if (!atlasLoaded && ResManager.Instance.GetAsset("UI/CommUI.xml", ResManager.AssetPath.StreamingAssets) != null)
            {
                atlasLoaded = true;
                var tex = ResManager.Instance.GetAsset("UI/CommUI.xml", ResManager.AssetPath.StreamingAssets).texture;
                Print("atlas UI/CommUI.xml loaded (" + tex.width + "x" + tex.height + ")");
            }
            for (; scenes < Host.loadedScenes.Count; scenes++) Print("scene loaded: " + Host.loadedScenes[scenes]);
            for (; sounds < Host.sounds.Count; sounds++) Print("sound: " + Host.sounds[sounds]);
            for (; logs < Host.log.Count; logs++) Print("log: " + Host.log[logs]);
            var home = UnityEngine.Object.FindObjectOfType<HomeUIController>();
            // Part sets raycastTarget to false on every button, so btnPlay becoming a raycast
            // target means something enabled it after the home scene was built.
            if (home && home.btnPlay.raycastTarget)
            {
                introDone = true;
                Print("home intro ran: Play, Rate us, Store and Privacy are live");
            }
        }
        // Returns 0 when the intro finished in time and 1 on timeout.
        return introDone ? 0 : 1;
    }

    static void Print(string what)
    {
        // The time is printed with two decimals, so 1.5 seconds shows as "1.50s".
        Console.WriteLine(Time.unscaledTime.ToString("0.00") + "s  " + what);
    }

    static void BuildLaunch()
    {
        Camera();
        var launch = new GameObject("LaunchManager").AddComponent<LaunchManager>();
        launch.cat = new GameObject("cat").transform;
        // With worldPositionStays false the child keeps its default local position, rotation and
        // scale under the LaunchManager.
        launch.cat.SetParent(launch.transform, false);
        launch.catWord = new GameObject("catWord").transform;
        launch.catWord.SetParent(launch.transform, false);
    }

    static void BuildHome()
    {
        Camera();
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.tag = "Canvas";
        var ui = canvas.AddComponent<HomeUIController>();
        ui.btnPricacy = Button("btnPricacy", canvas.transform);
        ui.btnRateus = Button("btnRateus", canvas.transform);
        ui.btnPlay = Button("btnPlay", canvas.transform);
        ui.btnStore = Button("btnStore", canvas.transform);
        ui.logo = Part("logo", canvas.transform);
        ui.food = Part("food", canvas.transform);
        // HomePageManager starts ShowAnim on this controller in OnLoadingRemoved, so it needs the
        // reference before then.
        new GameObject("HomePageManager").AddComponent<HomePageManager>().uiController = ui;
    }

    static void Camera()
    {
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        // At z -10, looking along +z, the orthographic camera sees objects placed at z 0.
        cam.transform.position = new Vector3(0, 0, -10);
        cam.AddComponent<Camera>().orthographic = true;
    }

    static Image Part(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var image = go.AddComponent<Image>();
        // Every part starts out ignoring raycasts, and Main treats btnPlay turning this back on as
        // the end of the intro.
        image.raycastTarget = false;
        return image;
    }

    static Image Button(string name, Transform parent)
    {
        var image = Part(name, parent);
        // A button here is a plain Part with UITouchScale added.
        image.gameObject.AddComponent<UITouchScale>();
        return image;
    }
}
