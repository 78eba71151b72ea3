/*
 * Loads a sprite, or a named frame from an .xml atlas, from StreamingAssets through ResManager. It
 * shows the result on the SpriteRenderer, or on the Image if there is no SpriteRenderer. A load id
 * makes sure only the newest request is applied. Init loads a batch of these together and reports
 * progress and completion.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DynamicAsset : MonoBehaviour
{
    [SerializeField] private string m_Url;
    [SerializeField] private string m_FrameName;
    public bool autoLoad;
    public UnityEvent onInited = new UnityEvent();

    private ResManager.Asset m_Asset;
    /// <summary>
    /// Once this is set, changing url or frameName reloads the sprite.
    /// </summary>
    private bool m_Inited;
    private int m_LoadId;

    public string url
    {
        get { return m_Url; }
        set
        {
            m_Url = value;
            // A new url reloads when the asset is already set up or autoLoad is on. A new
            // frameName reloads only when it is already set up.
            if (m_Inited || autoLoad) LoadSprite();
        }
    }

    public string frameName
    {
        get { return m_FrameName; }
        set
        {
            m_FrameName = value;
            if (m_Inited) LoadSprite();
        }
    }

    public ResManager.Asset asset
    {
        get { return m_Asset; }
    }

    void Start()
    {
        // Start loads only when nothing has loaded yet and a url is set.
        if (!m_Inited && !string.IsNullOrEmpty(m_Url)) LoadSprite();
    }

    public void LoadSprite()
    {
        LoadSprite(null);
    }

    private void LoadSprite(Action onDone)
    {
        m_Inited = true;
        // Each request takes a new id. If request 1 is followed by request 2, request 1's result
        // comes back with m_LoadId at 2 and is dropped.
        int id = ++m_LoadId;
        if (string.IsNullOrEmpty(m_Url))
        {
            m_Asset = null;
            // An empty url clears the sprite and finishes at once, without calling ResManager.
            SetSprite(null);
            if (onDone != null) onDone();
            return;
        }
        // A url ending in .xml, in any letter case, is loaded as an atlas, and frameName then
        // picks the sprite from it.
        var type = m_Url.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? ResManager.AssetType.Sprites : ResManager.AssetType.Sprite;
        ResManager.Instance.LoadAsset(new ResManager.Asset(m_Url, type, ResManager.AssetPath.StreamingAssets), loaded =>
        {
            // The test on this skips results that arrive after the component has been destroyed.
            if (this && id == m_LoadId)
            {
                m_Asset = loaded;
                SetSprite(loaded.GetSprite(type == ResManager.AssetType.Sprites ? m_FrameName : null));
                onInited.Invoke();
            }
            // onDone runs even for dropped or stale results, so the count in Init still reaches
            // its total.
            if (onDone != null) onDone();
        });
    }

    private void SetSprite(Sprite sprite)
    {
        var sr = GetComponent<SpriteRenderer>();
        if (sr)
        {
            sr.sprite = sprite;
            return;
        }
        var image = GetComponent<Image>();
        if (image) image.sprite = sprite;
    }

    public static void Init(DynamicAsset[] assets, Action onInited, Action<float> onProgress = null)
    {
        int total = 0, done = 0;
        if (assets != null)
        {
            foreach (var a in assets)
            {
                if (!a) continue;
                // Every asset in the batch is marked as set up, even one without a url, so later
                // url changes reload it.
                a.m_Inited = true;
                if (!string.IsNullOrEmpty(a.m_Url)) total++;
            }
        }
        // With no urls to load, or a null array, progress reports 1 and onInited runs straight
        // away.
        if (total == 0)
        {
            if (onProgress != null) onProgress(1f);
            if (onInited != null) onInited();
            return;
        }
        foreach (var a in assets)
        {
            if (!a || string.IsNullOrEmpty(a.m_Url)) continue;
            a.LoadSprite(() =>
            {
                done++;
                // With 4 urls, progress goes 0.25, 0.5, 0.75 and 1, and onInited runs once after
                // the last load.
                if (onProgress != null) onProgress((float)done / total);
                if (done == total && onInited != null) onInited();
            });
        }
    }
}
