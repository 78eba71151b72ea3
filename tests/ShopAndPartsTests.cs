/*
 * Tests store purchases, item and level locks, popups and small reusable parts against the
 * headless scene that Scene builds. Helpers build each popup as an inactive template, wire its
 * fields, and register it with Host under GameManager.ROOT_PATH plus its object name, so code that
 * loads resources by path finds it. Art writes small image files and an atlas into a fresh
 * streaming assets folder. Every test begins with Scene.NewWorld. Purchases and ads are driven by
 * editing PluginManager state (purchased, netAvailable, rewardReady) and calling its event
 * methods. A closed popup is detected with Unity's overloaded == null, which is true once the
 * object is destroyed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ShopAndPartsTests
{
    /// <summary>
    /// This is the alert text the plugin records for a purchase or restore attempted while
    /// PluginManager.netAvailable is false, as the tests read back from internalSDk.alerts.
    /// </summary>
    const string Offline = "Network is NOT available.";

    /// <summary>
    /// Makes a bare UI root tagged Canvas, without the controller and buttons that Scene.Canvas
    /// adds.
    /// </summary>
    static Transform Canvas()
    {
        var canvas = Scene.Make("Canvas", null, true);
        canvas.tag = "Canvas";
        canvas.AddComponent<Canvas>();
        return canvas.transform;
    }

    static T Prefab<T>(string name) where T : Component
    {
        var go = Scene.Make(name, null, true);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static T Register<T>(T prefab) where T : Component
    {
        // The lookup key is ROOT_PATH plus the object's name, so the name passed to Prefab is the
        // name the game loads.
        Host.RegisterResource(GameManager.ROOT_PATH + prefab.name, prefab.gameObject);
        prefab.gameObject.SetActive(true);
        return prefab;
    }

    /// <summary>
    /// Registers an empty UI object, for resource names that only need to resolve.
    /// </summary>
    static void Plain(string name)
    {
        Register(Prefab<RectTransform>(name));
    }

    static void Sound(string path)
    {
        // The sound is registered under its path, and the clip is named after the file part, so
        // Host.sounds can be counted after playback.
        Host.RegisterResource(GameManager.ROOT_PATH + path, new AudioClip(Path.GetFileName(path), 0.5f));
    }

    static void Art()
    {
        // Each call gets its own folder under the temp path. The Guid in "N" form has no dashes,
        // so files from earlier runs are never reused.
        var ui = Path.Combine(Path.GetTempPath(), "donut-i10-" + Guid.NewGuid().ToString("N"));
        Host.streamingAssetsPath = ui;
        ui = Path.Combine(ui, "CCATS1072", "UI");
        Directory.CreateDirectory(ui);
        // The picture sizes are checked later. RateUs switches info to the 400 by 300 picture, and
        // the atlas frames size GameTip's info, for example exit to 300 by 120.
        Scene.Png(Path.Combine(ui, "Rateus1.png"), 400, 300);
        Scene.Png(Path.Combine(ui, "Rateus2.png"), 300, 200);
        Scene.Png(Path.Combine(ui, "Popup.png"), 512, 256);
        File.WriteAllText(Path.Combine(ui, "Popup.xml"), "<TextureAtlas imagePath=\"Popup.png\">"
            + "<SubTexture name=\"why\" x=\"0\" y=\"0\" width=\"100\" height=\"50\"/><SubTexture name=\"not-now\" x=\"100\" y=\"0\" width=\"100\" height=\"50\"/>"
            + "<SubTexture name=\"exit\" x=\"0\" y=\"50\" width=\"300\" height=\"120\"/><SubTexture name=\"start_over\" x=\"300\" y=\"50\" width=\"200\" height=\"150\"/></TextureAtlas>");
    }

    static DynamicAsset Asset(string name, Transform parent, string url, string frame = "")
    {
        // The Image gives DynamicAsset something to draw into. url is relative to the streaming
        // assets folder, and an empty frame names no atlas frame.
        var da = Scene.Add<Image>(name, parent).gameObject.AddComponent<DynamicAsset>();
        da.url = url;
        da.frameName = frame;
        return da;
    }

    static Image Button(string name, Transform parent)
    {
        var img = Scene.Button(name, parent);
        // A Button is added on top of UITouchScale so that its interactable flag can be switched
        // off in the touch test.
        img.gameObject.AddComponent<Button>();
        return img;
    }

    static void StorePrefab()
    {
        var s = Prefab<StorePopUp>("StorePopUp");
        s.mask = Scene.Add<Image>("mask", s.transform);
        s.container = Scene.Add<RectTransform>("container", s.transform);
        s.close = Scene.Button("close", s.container);
        s.noads = Scene.Button("noads", s.container);
        s.allfood = Scene.Button("allfood", s.container);
        s.fullpack = Scene.Button("fullpack", s.container);
        s.decorapack = Scene.Button("decorapack", s.container);
        s.restore = Scene.Button("restore", s.container);
        Register(s);
        // BlockLayer is registered too, because the store test checks that no block layer is left
        // behind.
        Register(Prefab<BlockLayer>("BlockLayer"));
    }

    static void MiniStorePrefab()
    {
        var s = Prefab<MiniStorePopUp>("MiniStore");
        // With showContent set, the mini store lays out its buttons. The three plain names are the
        // lock icon and unlock effects used by locked items.
        s.showContent = true;
        s.mask = Scene.Add<Image>("mask", s.transform);
        s.container = Scene.Add<RectTransform>("container", s.transform);
        s.close = Scene.Button("close", s.container);
        s.fullpack = Scene.Button("fullpack", s.container);
        s.decorapack = Scene.Button("decorapack", s.container);
        s.mainStore = Scene.Button("mainStore", s.container);
        s.free = Scene.Button("free", s.container);
        s.foodPack = Scene.Button("foodPack", s.container);
        Register(s);
        Register(Prefab<BlockLayer>("BlockLayer"));
        Plain("IconLockUGUI");
        Plain("UnlockParticle_UGUI");
        Plain("UnlockParticle_Sprite");
    }

    static IconButton Icon(string id, Transform parent, LockType lockType = LockType.None, ToggleGroup group = null)
    {
        var img = Scene.Button(id, parent);
        // With a group, the icon also gets a Toggle in that group, so selecting one icon switches
        // the others off.
        if (group) img.gameObject.AddComponent<Toggle>().group = group;
        var icon = img.gameObject.AddComponent<IconButton>();
        icon.id = id;
        icon.lockType = lockType;
        return icon;
    }

    /// <summary>
    /// A purchase made before opening greys its button. With the network off, purchase and restore
    /// only raise alerts. A successful purchase greys the newly bought pack at once and, because
    /// the loaded scene is a level, closes the store.
    /// </summary>
    [Fact]
    public void StoreGreysWhatIsBoughtAlertsOfflineAndClosesInALevelWhenAPurchaseSucceeds()
    {
        Scene.NewWorld();
        StorePrefab();
        Host.RegisterScene("CCATS1072_Level1", () => Canvas());
        SceneLoading.Create("CCATS1072_Level1", 0);
        Scene.Run(0.1f);
        var plugin = PluginManager.Instance;
        // no_ads is added before Show, so the store reads it while opening and greys noads after
        // the three-second open.
        plugin.purchased.Add(GameManager.sku_no_ads);
        var store = StorePopUp.Show();
        Scene.Run(3);
        Assert.Equal(Color.gray, store.noads.color);
        Assert.Equal(Color.white, store.allfood.color);

        store.OnClickFoodPack();
        store.OnClickRestore();
        Assert.Equal(new[] { Offline, Offline }, plugin.internalSDk.alerts);
        // Once the network is on, a purchase that has not succeeded yet changes no colour and
        // leaves no block layer behind.
        PluginManager.netAvailable = true;
        store.OnClickFoodPack();
        Scene.Run(1);
        Assert.Equal(Color.white, store.allfood.color);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<BlockLayer>());

        plugin.purchased.Add(GameManager.sku_all_foods);
        // The sku is added to purchased before the event fires, since the store re-reads purchased
        // to choose its colours.
        plugin.OnPurchaseSuccessEvent(GameManager.sku_all_foods);
        Assert.Equal(Color.gray, store.allfood.color);
        Assert.Equal(Color.white, store.decorapack.color);
        Scene.Run(2);
        Assert.True(store == null);

        // Reopening shows allfood still grey because purchased persists, and the close button
        // destroys the store.
        store = StorePopUp.Show();
        Scene.Run(3);
        Assert.Equal(Color.gray, store.allfood.color);
        Scene.Click(store.close);
        Scene.Run(2);
        Assert.True(store == null);
    }

    /// <summary>
    /// The mini store opened from a food-locked icon hides decorapack. "Get free" does nothing
    /// until a rewarded ad is ready; once the reward callback arrives, the window closes, the lock
    /// image goes and the item unlocks.
    /// </summary>
    [Fact]
    public void MiniStoreFromALockedIconUnlocksItOnlyAfterARewardedAdCompletes()
    {
        Scene.NewWorld();
        var canvas = Canvas();
        MiniStorePrefab();
        StorePrefab();
        var icon = Icon("ice_3", canvas, LockType.Foods);
        Host.Frame();
        Assert.NotNull(icon.lockImg);

        icon.OnPointerClick(new PointerEventData(null));
        Scene.Run(3);
        var win = MiniStorePopUp.Instance;
        Assert.False(win.decorapack.gameObject.activeSelf);
        win.OnClickFoodPack();
        Assert.Equal(new[] { Offline }, PluginManager.Instance.internalSDk.alerts);
        win.OnClickGetFree();
        Scene.Run(2);
        Assert.True(win != null && icon.lockImg != null);
        // GetLockedById returns true when the item is usable; LockRules shows a None lock always
        // returns true. So false here means ice_3 is still locked.
        Assert.False(GameManager.GetLockedById(LockType.Foods, "ice_3"));

        PluginManager.Instance.rewardReady = true;
        win.OnClickGetFree();
        // This completes the ad that was started by the previous click; rewardReady alone does not
        // unlock anything.
        PluginManager.Instance.OnAdsRewardAction("", 1, false);
        Scene.Run(2);
        Assert.True(win == null && icon.lockImg == null);
        Assert.True(GameManager.GetLockedById(LockType.Foods, "ice_3"));

        var mixer = Scene.Make("mixer").AddComponent<BaseTool>();
        mixer.id = "mixer_2";
        mixer.lockType = LockType.Decora;
        Host.Frame();
        // A decora-locked tool opens the mini store with foodPack hidden, the mirror of the
        // food-locked icon above. Its main store button opens the full StorePopUp, and the tool
        // stays locked.
        Assert.True(mixer.CheckLockedAndShowStore(true));
        Scene.Run(3);
        Assert.False(MiniStorePopUp.Instance.foodPack.gameObject.activeSelf);
        MiniStorePopUp.Instance.OnClickMainStore();
        Scene.Run(2);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<StorePopUp>());
        Assert.NotNull(mixer.lockImg);
    }

    /// <summary>
    /// A true result means usable. Items with no lock, or with an empty id, are always usable,
    /// while food and decora items need their own pack.
    /// </summary>
    [Fact]
    public void LockRules()
    {
        Scene.NewWorld();
        var bought = PluginManager.Instance.purchased;
        Assert.True(GameManager.GetLockedById(LockType.None, "ice_1"));
        Assert.True(GameManager.GetLockedById(LockType.Foods, ""));
        Assert.False(GameManager.GetLockedById(LockType.Foods, "ice_1"));
        Assert.False(GameManager.GetLockedById(LockType.Decora, "candy_1"));

        var icon = Icon("ice_2", Canvas(), LockType.Foods);
        var tool = Scene.Make("spoon").AddComponent<BaseTool>();
        tool.id = "spoon";
        tool.lockType = LockType.Decora;
        bought.Add(GameManager.sku_all_foods);
        Host.Frame();
        // The lock images update within one frame of the purchase. The food icon loses its lock,
        // but the decora tool keeps its own.
        Assert.True(icon.lockImg == null && tool.lockImg != null);
        Assert.True(GameManager.GetLockedById(LockType.Foods, "ice_1"));
        Assert.False(GameManager.GetLockedById(LockType.Decora, "candy_1"));
        bought.Add(GameManager.sku_all_decora);
        Assert.True(GameManager.GetLockedById(LockType.Decora, "candy_1"));
        // Foods and decora together are not the full version. Adding no_ads to them is, and
        // sku_full_version alone unlocks both kinds.
        Assert.False(GameManager.GetUnlockFullVersion());
        bought.Add(GameManager.sku_no_ads);
        Assert.True(GameManager.GetUnlockFullVersion());
        bought.Clear();
        bought.Add(GameManager.sku_full_version);
        Assert.True(GameManager.GetLockedById(LockType.Foods, "ice_1") && GameManager.GetLockedById(LockType.Decora, "candy_1"));
        bought.Clear();

        // SaveById stores the current time in PlayerPrefs under the id, as DateTime ticks. The
        // unlock holds for under 24 hours: a save 23.9 hours old still counts, and one 24.1 hours
        // old has expired.
        GameManager.SaveById("candy_1");
        Assert.True(GameManager.GetLockedById(LockType.Decora, "candy_1"));
        PlayerPrefs.SetString("candy_1", DateTime.Now.AddHours(-23.9).Ticks.ToString());
        Assert.True(GameManager.GetLockedById(LockType.Decora, "candy_1"));
        PlayerPrefs.SetString("candy_1", DateTime.Now.AddHours(-24.1).Ticks.ToString());
        Assert.False(GameManager.GetLockedById(LockType.Decora, "candy_1"));
    }

    /// <summary>
    /// Builds level 5 inside the registered scene loader: a canvas, a game controller whose step1
    /// has a bowl, an egg plate and a draggable milk, and a page manager. The page manager's fields
    /// are assigned directly, and it is switched on after the game controller.
    /// </summary>
    static void Level5()
    {
        var ui = Scene.Canvas<Level5UIController>();
        var gc = Scene.Game<Level5GameController>();
        var step = Scene.Step<Level5Step1>(gc);
        step.bowl = Scene.Make("bowl", step.transform).transform;
        step.eggPlate = Scene.Make("eggPlate", step.transform).transform;
        step.milk = Scene.Make("milk", step.transform).AddComponent<SpriteDrag>();
        gc.step1 = step;
        var pm = Scene.Make("PageManager");
        pm.SetActive(false);
        var manager = pm.AddComponent<Level5PageManager>();
        manager.sceneId = "level5";
        manager.uiController = ui;
        manager.gameController = gc;
        gc.gameObject.SetActive(true);
        pm.SetActive(true);
    }

    /// <summary>
    /// Loading a locked level shows the scene lock and the mini store together. Only a successful
    /// food purchase closes both, records one play and starts the first step. A later load skips
    /// the lock and records another play.
    /// </summary>
    [Fact]
    public void LockedLevelBoughtFromTheSceneLockPlaysOnceAndEachPlayIsRecorded()
    {
        Scene.NewWorld();
        MiniStorePrefab();
        var locked = Prefab<ScenLockedController>("SceneLocked");
        locked.mask = Scene.Add<Image>("mask", locked.transform);
        locked.lockBtn = Button("lockBtn", locked.transform).transform;
        Register(locked);
        Host.RegisterScene("CCATS1072_Level5", Level5);
        SceneLoading.Create("CCATS1072_Level5", 0);
        Scene.Run(3);
        var sceneLock = ScenLockedController.Instance;
        var store = MiniStorePopUp.Instance;
        Assert.False(store.decorapack.gameObject.activeSelf);
        PluginManager.netAvailable = true;
        store.OnClickFoodPack();
        Scene.Run(2);
        // With the network on but no purchase yet, both windows stay open and no play is recorded.
        Assert.True(sceneLock != null && store != null);
        Assert.Equal(0, GameManager.GetFoodRecord());

        PluginManager.Instance.purchased.Add(GameManager.sku_all_foods);
        PluginManager.Instance.OnPurchaseSuccessEvent(GameManager.sku_all_foods);
        Scene.Run(2);
        Assert.True(sceneLock == null && store == null);
        Assert.Equal(1, GameManager.GetFoodRecord());
        var game = Level5PageManager.Instance.gameController;
        Assert.Same(game.step1, game.currentStep);

        // The sku is still in purchased, so this load shows no scene lock and the record goes from
        // 1 to 2.
        SceneLoading.Create("CCATS1072_Level5", 0);
        Scene.Run(1);
        Assert.Null(ScenLockedController.Instance);
        Assert.Equal(2, GameManager.GetFoodRecord());
        GameManager.ResetFoodRecord();
        Assert.Equal(0, GameManager.GetFoodRecord());
    }

    /// <summary>
    /// The first "why" click swaps the button to the not-now frame and info to the other picture.
    /// The second click, now not-now, closes without asking to rate, while "sure" closes and sets
    /// rateAsked.
    /// </summary>
    [Fact]
    public void RateUsWhyShowsTheOtherPictureAndNotNowWhileSureAsksThePluginToRate()
    {
        Scene.NewWorld();
        Art();
        Canvas();
        var prefab = Prefab<RateUsPopUp>("RateusPopUp");
        prefab.mask = Scene.Add<Image>("mask", prefab.transform);
        prefab.container = Scene.Add<RectTransform>("container", prefab.transform);
        prefab.info = Asset("info", prefab.container, "UI/Rateus2.png");
        prefab.btnWhy = Asset("btnWhy", prefab.container, "UI/Popup.xml", "why");
        Register(prefab);

        RateUsPopUp.Show();
        Scene.Run(1.5f);
        var rate = UnityEngine.Object.FindObjectOfType<RateUsPopUp>();
        // A full scale after 1.5 seconds shows the opening animation has finished.
        Assert.Equal(Vector3.one, rate.container.localScale);
        rate.OnClickWhy();
        Scene.Run(0.2f);
        Assert.Equal("not-now", rate.btnWhy.GetComponent<Image>().sprite.name);
        // The size now matches Rateus1 (400 by 300), not the 300 by 200 Rateus2 the template
        // started with, and ResManager no longer holds Rateus2.
        Assert.Equal(new Vector2(400, 300), rate.info.GetComponent<RectTransform>().sizeDelta);
        Assert.Null(ResManager.Instance.GetAsset("UI/Rateus2.png", ResManager.AssetPath.StreamingAssets));
        rate.OnClickWhy();
        Scene.Run(1.5f);
        Assert.True(rate == null);
        Assert.False(PluginManager.Instance.rateAsked);

        RateUsPopUp.Show();
        Scene.Run(1.5f);
        rate = UnityEngine.Object.FindObjectOfType<RateUsPopUp>();
        rate.OnClickSure();
        Scene.Run(1.5f);
        Assert.True(rate == null && PluginManager.Instance.rateAsked);
    }

    [Fact]
    public void GameTipShowsItsFrameAndAnswersYesOrNoWhenClosed()
    {
        Scene.NewWorld();
        Art();
        Canvas();
        var prefab = Prefab<GameTipPopUp>("GameTipPopUp");
        prefab.mask = Scene.Add<Image>("mask", prefab.transform);
        prefab.container = Scene.Add<RectTransform>("container", prefab.transform);
        prefab.info = Asset("info", prefab.container, "UI/Popup.xml");
        prefab.btnClose = Scene.Button("btnClose", prefab.container).GetComponent<UITouchScale>();
        prefab.btnYes = Scene.Button("btnYes", prefab.container).GetComponent<UITouchScale>();
        prefab.btnNo = Scene.Button("btnNo", prefab.container).GetComponent<UITouchScale>();
        Register(prefab);
        // answer stays set between the two tip rounds, so the final Assert.False passes only if
        // the No callback overwrites the earlier true.
        bool? answer = null;

        // The EXIT tip selects the exit frame of the atlas and sizes info to it, 300 by 120.
        GameTipPopUp.ShowGameTip(GameTipPopUp.EXIT, true, yes => answer = yes);
        Scene.Run(1.5f);
        var tip = GameTipPopUp.Instance;
        Assert.Equal("exit", tip.info.GetComponent<Image>().sprite.name);
        Assert.Equal(new Vector2(300, 120), tip.info.GetComponent<RectTransform>().sizeDelta);
        Scene.Click(tip.btnYes);
        Scene.Run(1.2f);
        Assert.True(tip == null && answer == true);

        GameTipPopUp.ShowGameTip(GameTipPopUp.START_OVER);
        Scene.Run(1.5f);
        // START_OVER shown without the flag and callback hides both Yes and No.
        Assert.False(GameTipPopUp.Instance.btnYes.gameObject.activeSelf || GameTipPopUp.Instance.btnNo.gameObject.activeSelf);
        GameTipPopUp.ShowGameTip(GameTipPopUp.BACK_HOME, true, yes => answer = yes);
        Scene.Run(1.5f);
        Scene.Click(GameTipPopUp.Instance.btnNo);
        Scene.Run(1.2f);
        Assert.False(answer);
    }

    static void Turn(Image knob)
    {
        for (int i = 0; i < 4; i++)
        {
            // Each drag moves 2000 pixels down, and the knobs are turned four times 0.2 seconds
            // apart. The null check means a knob without its listener yet is skipped silently.
            knob.GetComponent<EventTriggerListener>()?.OnDrag(new PointerEventData(null) { delta = new Vector2(0, -2000) });
            Scene.Run(0.2f);
        }
    }

    [Fact]
    public void OvenCompletesWhenTheTimeKnobThenTheTemperatureKnobAreTurned()
    {
        Scene.NewWorld();
        var oven = Scene.OvenPopUp(Canvas());
        var go = oven.gameObject;
        bool done = false;
        oven.onComplete = () => done = true;
        go.SetActive(true);
        Scene.Run(1.5f);
        // Before any turn the hand is shown and the temperature knob ignores touches.
        Assert.True(oven.hand.gameObject.activeSelf);
        Assert.False(oven.temp.raycastTarget);

        Turn(oven.time);
        // The time knob ends at 180 degrees to one decimal place, and only then does the
        // temperature knob accept touches.
        Assert.Equal(180f, oven.time.transform.localEulerAngles.z, 1);
        Assert.True(oven.temp.raycastTarget);
        Turn(oven.temp);
        Assert.Equal(180f, oven.temp.transform.localEulerAngles.z, 1);
        Scene.Run(1.5f);
        // After the second knob, onComplete runs and the popup destroys itself within 1.5 seconds.
        Assert.True(done && oven == null);
    }

    [Fact]
    public void ProgressBarFillsStarsInQuartersAndRingsOncePerNewStar()
    {
        Scene.NewWorld();
        // Registering the sound lets Host.sounds record each time the bar plays it.
        Sound("Sounds/Magic effect");
        var bar = Scene.Add<ProgressBar>("proBar", Canvas());
        Image[] stars = { bar.star1 = Scene.Add<Image>("star1", bar.transform), bar.star2 = Scene.Add<Image>("star2", bar.transform),
            bar.star3 = Scene.Add<Image>("star3", bar.transform), bar.star4 = Scene.Add<Image>("star4", bar.transform) };
        Host.Frame();
        Assert.All(stars, s => Assert.Equal(0, s.fillAmount));

        for (int i = 1; i <= 10; i++)
        {
            // Progress rises 0.05 per step. After ten steps, at 0.5, the first two stars are full
            // and the others empty, so each star covers a quarter.
            bar.SetProgress(i / 20f);
            Scene.Run(0.2f);
        }
        Assert.Equal(new[] { 1f, 1f, 0f, 0f }, stars.Select(s => s.fillAmount));
        Assert.Single(Host.sounds);
        for (int i = 11; i <= 20; i++)
        {
            bar.SetProgress(i / 20f);
            Scene.Run(0.2f);
        }
        Assert.All(stars, s => Assert.Equal(1, s.fillAmount));
        // By 0.5 the bar has played the sound once, and by full progress three times in all.
        Assert.Equal(3, Host.sounds.Count);
    }

    static void Press(Component item)
    {
        // Every pointer-down handler and then every click handler on the object is called, so
        // UITouchScale, Button, Toggle and IconButton all receive the press.
        foreach (var h in item.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData(null));
        foreach (var h in item.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null));
    }

    /// <summary>
    /// A touch-scale press counts only while its Button is interactable and the UITouchScale is
    /// enabled. Pressing an icon reports it through OnClick and switches the other toggle in its
    /// group off.
    /// </summary>
    [Fact]
    public void TouchScaleClicksOnlyWhileEnabledAndInteractableAndIconsSwitchedOnCallOnClick()
    {
        Scene.NewWorld();
        Sound("UI/button_common");
        var canvas = Canvas();
        var play = Button("btnPlay", canvas);
        int clicks = 0;
        play.GetComponent<UITouchScale>().onTouchClick.AddListener(() => clicks++);
        var group = Scene.Make("tabs", canvas, true).AddComponent<ToggleGroup>();
        var a = Icon("candy_1", group.transform, LockType.None, group);
        var b = Icon("candy_2", group.transform, LockType.None, group);
        IconButton chosen = null;
        a.OnClick = b.OnClick = i => chosen = i;
        Host.Frame();

        Press(play);
        // The second press is blocked by interactable, and the third by disabling the component.
        // That leaves one click and one sound.
        play.GetComponent<Button>().interactable = false;
        Press(play);
        play.GetComponent<Button>().interactable = true;
        play.GetComponent<UITouchScale>().enabled = false;
        Press(play);
        Assert.Equal(1, clicks);
        Assert.Single(Host.sounds);

        Press(b);
        Assert.Same(b, chosen);
        Press(a);
        Assert.Same(a, chosen);
        Assert.False(b.GetComponent<Toggle>().isOn);
        // Each icon press adds one sound to the button's one, giving three.
        Assert.Equal(3, Host.sounds.Count);
    }

    [Fact]
    public void BlockLayerShowAddsALayerAndRemoveTakesTheLastNowOrAfterADelay()
    {
        Scene.NewWorld();
        // Registered under BlockLayer2, the name BlockLayer.Show loads.
        Register(Prefab<BlockLayer>("BlockLayer2"));
        BlockLayer.Show();
        BlockLayer.Show();
        var shown = UnityEngine.Object.FindObjectsOfType<BlockLayer>();
        Assert.Equal(2, shown.Length);

        BlockLayer.Remove();
        Host.Frame();
        // Remove without a delay has taken a layer away by the next frame, and the remaining one
        // survives.
        Assert.True(shown[1] == null && shown[0] != null);
        // With a 0.5-second delay, the layer is still there after 0.3 seconds and gone after 0.6.
        BlockLayer.Remove(0.5f);
        Scene.Run(0.3f);
        Assert.True(shown[0] != null);
        Scene.Run(0.3f);
        Assert.True(shown[0] == null);
    }

    static DynamicAssetAnim Frames(bool loop)
    {
        var da = Scene.Make("anim").AddComponent<SpriteRenderer>().gameObject.AddComponent<DynamicAsset>();
        // autoLoad shows the first frame at once. The three paths are the frames the animation
        // steps through.
        da.autoLoad = true;
        da.url = "Level1/3/0.png";
        var anim = da.gameObject.AddComponent<DynamicAssetAnim>();
        anim.isLoop = loop;
        anim.path = new[] { "Level1/3/0.png", "Level1/3/1.png", "Level1/3/2.png" };
        return anim;
    }

    static string Shown(DynamicAssetAnim anim)
    {
        var sprite = anim.GetComponent<SpriteRenderer>().sprite;
        // Unity's bool conversion makes a missing or destroyed sprite give null.
        return sprite ? sprite.name : null;
    }

    /// <summary>
    /// Traced with three frames: at 0.6 seconds both animations show frame 1, and at 1.1 seconds
    /// frame 2. At 1.6 seconds the looping one wraps to frame 0, while the one-shot stays on frame
    /// 2 with onComplete fired exactly once, even a second later. Clear empties the sprite by the
    /// next frame.
    /// </summary>
    [Fact]
    public void FrameAnimationAdvancesEachDuringLoopsOrStopsWithOnCompleteAndClearEmpties()
    {
        Scene.NewWorld();
        var loop = Frames(true);
        var once = Frames(false);
        int completed = 0;
        once.onComplete = () => completed++;

        Scene.Run(0.6f);
        Assert.Equal("Level1/3/1.png", Shown(loop));
        Scene.Run(0.5f);
        Assert.Equal("Level1/3/2.png", Shown(loop));
        Scene.Run(0.5f);
        Assert.Equal("Level1/3/0.png", Shown(loop));
        Assert.Equal("Level1/3/2.png", Shown(once));
        Assert.Equal(1, completed);
        Scene.Run(1);
        Assert.Equal(1, completed);
        Assert.Equal("Level1/3/2.png", Shown(once));

        once.Clear();
        Host.Frame();
        Assert.Null(Shown(once));
    }

    [Fact]
    public void PathGivesWorldPointsForTheDragTipAndTestsPolygonsAndSegments()
    {
        Scene.NewWorld();
        var gc = Scene.Game<Level1GameController>();
        gc.gameObject.SetActive(true);
        var path = Scene.Make("knifePath").AddComponent<PathCollect>();
        // Position (1,2), a 90-degree turn and scale 2 map the local unit square
        // (0,0),(1,0),(1,1),(0,1) to the world corners (1,2),(1,4),(-1,4),(-1,2).
        path.transform.position = new Vector3(1, 2, 0);
        path.transform.localEulerAngles = new Vector3(0, 0, 90);
        path.transform.localScale = Vector3.one * 2;
        path.m_Path = new[] { Vector3.zero, Vector3.right, new Vector3(1, 1, 0), Vector3.up };

        // The tip starts on the first corner and after 0.5 seconds reaches (1,3), halfway along
        // the first edge.
        gc.ShowDragTip(path.worldPath, 1);
        Assert.Equal(new Vector3(1, 2, 0), gc.dragTip.position);
        Scene.Run(0.5f);
        Assert.Equal(3f, gc.dragTip.position.y, 2);
        Assert.Equal(1f, gc.dragTip.position.x, 2);

        var square = path.worldPath;
        // The square spans x -1 to 1 and y 2 to 4, so (0,3) is inside and (2,3) is outside.
        Assert.True(PathCollect.IsInPolygon(new Vector3(0, 3, 0), square));
        Assert.False(PathCollect.IsInPolygon(new Vector3(2, 3, 0), square));
        // The diagonals (1,2)–(-1,4) and (1,4)–(-1,2) cross at the centre, (0,3).
        var cross = PathCollect.FindIntersection(square[0], square[2], square[1], square[3]);
        Assert.Equal(0f, cross.x, 3);
        Assert.Equal(3f, cross.y, 3);
        // The edge (1,2)–(1,4) and the segment (2,2)–(3,4) never meet, and FindIntersection
        // reports that as Vector3.zero.
        Assert.Equal(Vector3.zero, PathCollect.FindIntersection(square[0], square[1], new Vector3(2, 2, 0), new Vector3(3, 4, 0)));
    }
}
