/*
 * Drives the startup of a scene: Awake points the resource and audio managers at the shared root
 * path, then Start plays the background music and runs a two-stage preload, first ResManager
 * assets and then DynamicAsset entries, skipping each stage whose array is empty. When both stages
 * finish, the manager hooks the unlock events and ad callbacks, calls the subclass Init, and calls
 * OnLoadingRemoved once any loading screen has gone. Subclasses supply Init and OnLoadingRemoved.
 */
using UnityEngine;

/// <summary>
/// 游戏Scene中总管脚本
/// </summary>
public abstract class BasePageManager : MonoBehaviour
{
    /// <summary>
    /// 场景ID
    /// </summary>
    public string sceneId;
    /// <summary>
    /// 背景音乐
    /// </summary>
    public AudioClip bgm;

    public AudioClip inSound;

    /// <summary>
    /// 预加载资源列表
    /// </summary>
    public ResManager.Asset[] preloadAssets;
    public DynamicAsset[] preloadDynamicAsset;

    protected abstract void Init();
    protected abstract void OnLoadingRemoved();

    /// <summary>
    /// Awake runs before any Start, so the search paths are set before Start begins loading;
    /// overrides should call base.Awake.
    /// </summary>
    protected virtual void Awake()
    {
        ResManager.Instance.searchPath = GameManager.ROOT_PATH;
        AudioManager.Instance.searchPath = GameManager.ROOT_PATH;
    }

    protected virtual void Start()
    {
        if (bgm) AudioManager.Instance.PlayBgMusic(bgm, true);

        if (preloadAssets != null && preloadAssets.Length > 0)
        {
            // _PreloadedResAssets is the completion callback; it ignores the loaded array and only
            // moves on to the dynamic stage.
            ResManager.Instance.LoadGroup(preloadAssets, _PreloadedResAssets, null);
        }
        else
        {
            // With nothing to load, the chain is entered directly with null, so both branches
            // reach the same next stage.
            _PreloadedResAssets(null);
        }
    }

    private void _PreloadedResAssets(ResManager.Asset[] assets)
    {
        if (preloadDynamicAsset != null && preloadDynamicAsset.Length > 0)
        {
            DynamicAsset.Init(preloadDynamicAsset, OnPreloadComplete, null);
        }
        else
        {
            OnPreloadComplete();
        }
    }

    private void OnPreloadComplete()
    {
        // Both arrays are cleared once used, so a later Start on this object would skip
        // preloading.
        preloadAssets = null;
        preloadDynamicAsset = null;

        // Removing before adding keeps each handler registered once, even if this method runs
        // again.
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_DECORA, OnUnlockContents);
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_FOODS, OnUnlockLevels);

        Messenger.AddListener(GameManager.EVENT_UNLOCK_DECORA, OnUnlockContents);
        Messenger.AddListener(GameManager.EVENT_UNLOCK_FOODS, OnUnlockLevels);

        PluginManager.Instance.OnAdsShowHandler += OnAdsShowHandler;
        PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemoveHandler;

        Init();

        if (SceneLoading.current != null)
        {
            // The handler is attached before Remove so the removal event cannot be missed; without
            // a loading screen, OnLoadingRemoved runs at once.
            SceneLoading.current.OnRemoved += delegate (SceneLoading loading){
                OnLoadingRemoved();
            };
            SceneLoading.current.Remove();
        }
        else
        {
            OnLoadingRemoved();
        }
    }

    protected virtual void OnUnlockContents() { }

    protected virtual void OnUnlockLevels() { }

    public virtual void PlayGame()
    {
        if (inSound)
        {
            AudioManager.Instance.PlaySoundEffect(inSound, 1f, 0f);
            // Clearing the clip makes only the first PlayGame call play the entry sound.
            inSound = null;
        }
    }

    /// <summary>
    /// Full-screen and reward-video ads freeze game time and mute all audio; other ad types change
    /// nothing.
    /// </summary>
    private void OnAdsShowHandler(AdType type)
    {
        if (type == AdType.FullScreen || type == AdType.RewardVideo)
        {
            Time.timeScale = 0;
            AudioListener.volume = 0;
        }
    }

    private void OnAdsRemoveHandler(AdType type)
    {
        if (type == AdType.FullScreen||type== AdType.RewardVideo)
        {
            Time.timeScale = 1;
            AudioListener.volume = 1;
        }
    }

    /// <summary>
    /// Unsubscribing here stops the messenger and the plugin singleton from calling into a
    /// destroyed manager.
    /// </summary>
    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_DECORA, OnUnlockContents);
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_FOODS, OnUnlockLevels);

        PluginManager.Instance.OnAdsShowHandler -= OnAdsShowHandler;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
    }
}
