/*
 * Drives three end-to-end scenarios through the simulated host: launch into the home page, the
 * home page's buttons, popups and escape dialog, and the select page's slide-in, level choice and
 * return home. Each test starts from Scene.NewWorld, wires the needed fields by hand, advances
 * simulated time with Host.Run, then checks what the host recorded: loaded scenes, opened URLs,
 * sounds, log lines and the quit flag. Popup objects are registered as resources by path through
 * the reflection helper at the end, before any controller asks for them.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void LaunchLoadsTheAtlasThenTheHomePage()
    {
        Scene.NewWorld();
        // A fresh temporary folder per run keeps the atlas files from mixing with other runs;
        // ResManager resolves StreamingAssets lookups under this path, which the GetAsset check
        // below depends on.
        Host.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        var ui = Directory.CreateDirectory(Path.Combine(Host.streamingAssetsPath, "SOLTEVAN1072", "UI")).FullName;
        // The atlas names CommUI.png as its image and holds one 1x1 frame, so the cached texture
        // read back later must be 1 pixel wide, matching the PNG written next.
        File.WriteAllText(Path.Combine(ui, "CommUI.xml"), "<TextureAtlas imagePath=\"CommUI.png\"><SubTexture name=\"exit\" x=\"0\" y=\"0\" width=\"1\" height=\"1\"/></TextureAtlas>");
        Scene.Png(Path.Combine(ui, "CommUI.png"), 1, 1);
        // LaunchManager gets its two transforms and four product id strings assigned here, before
        // the first frame runs.
        var launch = Scene.Add<LaunchManager>("LaunchManager");
        launch.cat = Scene.Make("cat", launch.transform).transform;
        launch.catWord = Scene.Make("catWord", launch.transform).transform;
        launch.ios_full_version = "full_version";
        launch.ios_all_foods = "all_foods";
        launch.ios_all_decora = "all_decora";
        launch.ios_no_ads = "no_ads";

        // Five simulated seconds cover loading the atlas and switching scenes; loadedScenes must
        // then hold exactly one entry, so no other scene was loaded in between.
        Host.Run(5f);

        Assert.Equal(new[] { "SOLTEVAN1072_HomePage" }, Host.loadedScenes);
        Assert.Equal("SOLTEVAN1072_HomePage", SceneLoading.currSceneName);
        var atlas = ResManager.Instance.GetAsset("UI/CommUI.xml", ResManager.AssetPath.StreamingAssets);
        Assert.True(atlas.cached);
        Assert.Equal(1, atlas.texture.width);
        // Any log line starting with "Error", such as a failed atlas read, fails the test.
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Error"));
    }

    [Fact]
    public void HomeIntroThenPlayRateStorePrivacyAndEscape()
    {
        Scene.NewWorld();
        // Popups are registered under their resource paths before the home page exists, so opening
        // them by path works on the first click.
        Popup<RateUsPopUp>("CCATS1072/RateusPopUp");
        Popup<StorePopUp>("CCATS1072/StorePopUp");
        Popup<GameTipPopUp>("CCATS1072/GameTipPopUp");
        // The tagged canvas with a GraphicRaycaster is where the popup assertions below look for
        // RateUsPopUp and StorePopUp.
        var canvas = Scene.Make("Canvas", null, true);
        canvas.tag = "Canvas";
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        var home = canvas.AddComponent<HomeUIController>();
        home.btnPricacy = Scene.Button("btnPricacy", canvas.transform);
        home.btnRateus = Scene.Button("btnRateus", canvas.transform);
        home.btnPlay = Scene.Button("btnPlay", canvas.transform);
        home.btnStore = Scene.Button("btnStore", canvas.transform);
        home.logo = Scene.Add<Image>("logo", canvas.transform);
        home.food = Scene.Add<Image>("food", canvas.transform);
        // Every image starts with raycastTarget off, so the check after 3.5 seconds shows the home
        // intro turned all four buttons back on.
        foreach (var g in canvas.GetComponentsInChildren<Image>()) g.raycastTarget = false;
        Scene.Add<HomePageManager>("HomePageManager").uiController = home;

        Host.Run(3.5f);
        Assert.True(home.btnPlay.raycastTarget && home.btnRateus.raycastTarget && home.btnStore.raycastTarget && home.btnPricacy.raycastTarget);

        // Rate and store each add a popup under the canvas; privacy adds exactly one entry to the
        // host's opened URLs.
        Scene.Click(home.btnRateus);
        Scene.Click(home.btnStore);
        Scene.Click(home.btnPricacy);
        Assert.NotNull(canvas.GetComponentInChildren<RateUsPopUp>());
        Assert.NotNull(canvas.GetComponentInChildren<StorePopUp>());
        Assert.Equal(new[] { "https://www.studio.example/privacy-policy/" }, Host.openedURLs);

        // Escape shows the tip popup with the "exit" frame; No closes it within 1.5 s and leaves
        // quit false, while a second Escape followed by Yes sets Host.quit.
        Host.KeyDown(KeyCode.Escape);
        Host.Run(2f);
        Assert.Equal("exit", GameTipPopUp.Instance.info.frameName);
        Scene.Click(GameTipPopUp.Instance.btnNo);
        Host.Run(1.5f);
        Assert.True(GameTipPopUp.Instance == null);
        Assert.False(Host.quit);
        Host.KeyDown(KeyCode.Escape);
        Host.Run(2f);
        Scene.Click(GameTipPopUp.Instance.btnYes);
        Host.Run(1.5f);
        Assert.True(Host.quit);

        // Host.quit is only recorded, so the world keeps running and Play still leads to the
        // character page one second later.
        Scene.Click(home.btnPlay);
        Host.Run(1f);
        Assert.Equal("SOLTEVAN1072_CharacterPage", SceneLoading.currSceneName);
    }

    [Fact]
    public void SelectPageSlidesInChoosesALevelAndGoesHome()
    {
        Scene.NewWorld();
        Host.RegisterResource("CCATS1072/VO/Galaxy donuts", new AudioClip("VO/Galaxy donuts", 1f));
        SelectPageUIController select = null;
        // The scene factory builds the canvas inactive so every controller field is set before its
        // components wake, then activates it and adds the manager.
        Host.RegisterScene("CCATS1072_SelectPage", () =>
        {
            var go = Scene.Make("Canvas", null, true);
            go.SetActive(false);
            select = go.AddComponent<SelectPageUIController>();
            select.btnHome = Scene.Button("btnHome", go.transform);
            select.btnMoregame = Scene.Add<Image>("btnMoregame", go.transform);
            select.pageView = Scene.Add<Image>("pageView", go.transform).rectTransform;
            select.pageView.gameObject.AddComponent<PageView>();
            select.selectParticle = Scene.Add<Particle2DUGUI>("selectParticle", go.transform);
            var content = Scene.Make("Content", select.pageView, true).transform;
            for (int i = 1; i <= 5; i++)
            {
                var item = Scene.Add<Image>("Item_" + i, content);
                // Items sit 1000 units apart on x, item n at (n - 1) * 1000, so Item_2 is at 1000.
                item.transform.localPosition = new Vector3((i - 1) * 1000f, 0, 0);
                Scene.Add<Animator>("food", item.transform);
            }
            go.SetActive(true);
            Scene.Add<SelectPageManager>("SelectPageManager").uiController = select;
        });

        SceneLoading.Create("CCATS1072_SelectPage", 0.6f);
        Host.Run(4.5f);
        // After 4.5 s the slide-in has brought the page view back to x 0, compared to one decimal
        // place.
        Assert.Equal(0f, select.pageView.anchoredPosition.x, 1);
        select.OnClickItem(select.pageView.Find("Content/Item_2").gameObject);
        Assert.Contains("VO/Galaxy donuts", Host.sounds);
        Host.Run(2f);
        Assert.Equal("CCATS1072_Level2", SceneLoading.currSceneName);

        // On the second visit Content starts at -1000, shifted left by Item_2's offset, the item
        // chosen on the first visit.
        SceneLoading.Create("CCATS1072_SelectPage", 0.6f);
        Host.Run(4.5f);
        Assert.Equal(-1000f, select.pageView.Find("Content").localPosition.x, 1);
        Scene.Click(select.btnHome);
        Host.Run(1f);
        Assert.Equal("CCATS1072_HomePage", SceneLoading.currSceneName);
    }

    /// <summary>
    /// Builds an inactive root holding T, gives each public instance field of a Component type a
    /// child made by Scene.Button, filled with that child's component of the field's type or a
    /// newly added one, registers the root under path, then reactivates it; fields of other types
    /// stay unset.
    /// </summary>
    static void Popup<T>(string path) where T : MonoBehaviour
    {
        var root = Scene.Make(typeof(T).Name, null, true);
        root.SetActive(false);
        var popup = root.AddComponent<T>();
        foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (typeof(Component).IsAssignableFrom(f.FieldType))
            {
                var part = Scene.Button(f.Name, root.transform);
                f.SetValue(popup, part.GetComponent(f.FieldType) ?? part.gameObject.AddComponent(f.FieldType));
            }
        Host.RegisterResource(path, root);
        root.SetActive(true);
    }
}
