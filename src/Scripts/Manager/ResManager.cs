/*
 * Loads textures, single sprites and XML-described sprite atlases from the streaming-assets or
 * persistent-data folder, caching them by folder and url. LoadAsset and LoadGroup run a coroutine
 * that waits one frame, then loads every asset synchronously through Load. Load copies the
 * references of a cached entry of the same type, or reads the file and stores the Asset itself as
 * the entry. When the runner object is missing, the cache is cleared before a new runner is made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

public class ResManager
{
    public enum AssetType { Sprite, Sprites, Texture2D }
    public enum AssetPath { StreamingAssets, PersistentData }

    [Serializable]
    public class Asset
    {
        public string url;
        public AssetType type;
        public AssetPath path;
        public bool cached;

        public Asset(string url, AssetType type, AssetPath path, bool cached = false)
        {
            this.url = url;
            this.type = type;
            this.path = path;
            this.cached = cached;
        }

        public Texture2D texture { get; internal set; }
        public Sprite sprite { get; internal set; }
        internal Dictionary<string, Sprite> frames;

        internal bool loaded { get { return texture != null; } }

        internal Sprite GetSprite(string frameName)
        {
            // Sprite assets have no frames and get the whole-texture sprite. Atlas and Texture2D
            // assets leave sprite null, so an atlas needs a frame name.
            if (frames == null || string.IsNullOrEmpty(frameName)) return sprite;
            Sprite s;
            // Names are tried as given, then with .png added, so "hero" also finds a frame named
            // "hero.png". An unknown name gives null.
            if (frames.TryGetValue(frameName, out s) || frames.TryGetValue(frameName + ".png", out s)) return s;
            return null;
        }

        internal void CopyFrom(Asset other)
        {
            texture = other.texture;
            sprite = other.sprite;
            frames = other.frames;
        }

        public void Dispose()
        {
            // Destroys the cached objects for this url and folder, which every Asset that copied
            // them from the cache still references.
            ResManager.Instance.DisposeAsset(url, path);
            texture = null;
            sprite = null;
            frames = null;
        }
    }

    public static readonly ResManager Instance = new ResManager();

    public string searchPath = GameManager.ROOT_PATH;

    private readonly Dictionary<string, Asset> m_Assets = new Dictionary<string, Asset>();
    private HiddenRunner m_Runner;

    private ResManager() { }

    private HiddenRunner Runner
    {
        get
        {
            if (!m_Runner)
            {
                m_Assets.Clear();
                m_Runner = HiddenRunner.Create("ResManager");
            }
            return m_Runner;
        }
    }

    private static string Key(string url, AssetPath path)
    {
        return (int)path + ":" + url;
    }

    public void LoadAsset(Asset asset, Action<Asset> onLoaded, Action<float> onProgress = null)
    {
        LoadGroup(new[] { asset }, assets => { if (onLoaded != null) onLoaded(asset); }, onProgress);
    }

    public void LoadGroup(Asset[] assets, Action<Asset[]> onLoaded, Action<float> onProgress = null)
    {
        Runner.StartCoroutine(LoadRoutine(assets ?? new Asset[0], onLoaded, onProgress));
    }

    public Asset GetAsset(string url, AssetPath path)
    {
        Asset asset;
        if (m_Runner && m_Assets.TryGetValue(Key(url, path), out asset) && asset.loaded) return asset;
        return null;
    }

    public void DisposeAsset(string url, AssetPath path = AssetPath.StreamingAssets)
    {
        Asset asset;
        var key = Key(url, path);
        if (!m_Assets.TryGetValue(key, out asset)) return;
        m_Assets.Remove(key);
        if (asset.frames != null)
        {
            foreach (var s in asset.frames.Values) if (s) UnityEngine.Object.Destroy(s);
        }
        if (asset.sprite) UnityEngine.Object.Destroy(asset.sprite);
        if (asset.texture) UnityEngine.Object.Destroy(asset.texture);
    }

    public void LoadTexture2DFromStreamingAsset(string url, Action<Texture2D> onLoaded)
    {
        Runner.StartCoroutine(NextFrame(() => onLoaded(ReadTexture(AssetPath.StreamingAssets, url))));
    }

    public void LoadSpriteFromStreamingAsset(string url, Action<Sprite> onLoaded)
    {
        Runner.StartCoroutine(NextFrame(() => onLoaded(CreateSprite(ReadTexture(AssetPath.StreamingAssets, url)))));
    }

    private IEnumerator NextFrame(Action action)
    {
        yield return null;
        action();
    }

    private IEnumerator LoadRoutine(Asset[] assets, Action<Asset[]> onLoaded, Action<float> onProgress)
    {
        yield return null;
        // All assets load within one frame, and progress is reported after each one, for example
        // 0.25, 0.5, 0.75 and 1 for four assets. An empty array reports no progress and still
        // calls onLoaded.
        for (int i = 0; i < assets.Length; i++)
        {
            Load(assets[i]);
            if (onProgress != null) onProgress((i + 1f) / assets.Length);
        }
        if (onLoaded != null) onLoaded(assets);
    }

    private void Load(Asset asset)
    {
        if (asset == null || asset.loaded) return;
        Asset cached;
        var key = Key(asset.url, asset.path);
        // The type must match, so a url cached as Texture2D is read again when asked for as
        // Sprite, and the new Asset replaces the old entry.
        if (m_Assets.TryGetValue(key, out cached) && cached.loaded && cached.type == asset.type)
        {
            asset.CopyFrom(cached);
            return;
        }
        if (asset.type == AssetType.Sprites)
        {
            LoadAtlas(asset);
        }
        else
        {
            asset.texture = ReadTexture(asset.path, asset.url);
            if (asset.type == AssetType.Sprite) asset.sprite = CreateSprite(asset.texture);
        }
        // A missing persistent file is not cached, so a later Load reads it again once the file
        // exists. Streaming assets are cached even when their file is missing.
        if (asset.path == AssetPath.StreamingAssets || File.Exists(FullPath(asset.path, asset.url))) m_Assets[key] = asset;
    }

    private void LoadAtlas(Asset asset)
    {
        asset.frames = new Dictionary<string, Sprite>();
        var file = FullPath(asset.path, asset.url);
        // Without the XML file the url is read as a plain texture, and the asset keeps an empty
        // frame table.
        if (!File.Exists(file))
        {
            asset.texture = ReadTexture(asset.path, asset.url);
            return;
        }
        var root = XDocument.Load(file).Root;
        // The atlas image is found relative to the XML file's folder, so "ui/atlas.xml" with
        // imagePath "atlas.png" reads "ui/atlas.png".
        var dir = Path.GetDirectoryName(asset.url).Replace('\\', '/');
        var image = (string)root.Attribute("imagePath");
        var tex = ReadTexture(asset.path, string.IsNullOrEmpty(dir) ? image : dir + "/" + image);
        asset.texture = tex;
        foreach (var e in root.Elements("SubTexture"))
        {
            float w = Clamp(Attr(e, "width"), 1, tex.width), h = Clamp(Attr(e, "height"), 1, tex.height);
            // XML y counts from the top and Sprite.Create counts from the bottom, so y is flipped:
            // a 256-high texture with y=10 and height=50 gives 256-10-50 = 196. Clamping keeps
            // each rectangle inside the texture.
            float x = Clamp(Attr(e, "x"), 0, tex.width - w), y = Clamp(tex.height - Attr(e, "y") - h, 0, tex.height - h);
            var s = Sprite.Create(tex, new Rect(x, y, w, h), new Vector2(0.5f, 0.5f));
            s.name = (string)e.Attribute("name");
            asset.frames[s.name] = s;
        }
    }

    private static float Attr(XElement e, string name)
    {
        var a = e.Attribute(name);
        // A missing attribute counts as 0. Values parse with the invariant culture, so "12.5"
        // reads the same in every locale, and a malformed value throws.
        return a == null ? 0f : float.Parse(a.Value, CultureInfo.InvariantCulture);
    }

    private static float Clamp(float v, float min, float max)
    {
        return Math.Max(min, Math.Min(v, max));
    }

    private string FullPath(AssetPath path, string url)
    {
        var root = path == AssetPath.PersistentData ? Application.persistentDataPath : Application.streamingAssetsPath;
        // searchPath and url are joined by plain concatenation, so any separator between them has
        // to be part of one of them.
        return Path.Combine(root, searchPath + url);
    }

    private Texture2D ReadTexture(AssetPath path, string url)
    {
        var file = FullPath(path, url);
        var bytes = new byte[0];
        if (File.Exists(file)) bytes = File.ReadAllBytes(file);
        else Debug.LogError("ResManager: file not found " + file);
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        tex.LoadImage(bytes);
        tex.name = url;
        return tex;
    }

    private static Sprite CreateSprite(Texture2D tex)
    {
        var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        s.name = tex.name;
        return s;
    }
}
