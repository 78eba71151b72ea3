// Stand-in for the Unity engine (UnityEngine): the host's side (what the player and the editor do) - frames, input, scenes, prefabs, paths.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();

        public static readonly List<string> log = new List<string>();
        public static readonly List<string> sounds = new List<string>();
        public static readonly List<string> openedURLs = new List<string>();
        public static readonly List<string> loadedScenes = new List<string>();
        public static bool quit;
        public static bool pointerOverUI;
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static event Action onReset;

        public static void Reset()
        {
            Engine.Clear();
            s_scenes.Clear();
            s_resources.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            log.Clear(); sounds.Clear(); openedURLs.Clear(); loadedScenes.Clear();
            quit = false;
            pointerOverUI = false;
            SetScreen(1024, 768);
            Random.InitState(0);
            RenderTexture.active = null;
            AudioListener.volume = 1;
            EventSystems.EventSystem.current = null;
            onReset?.Invoke();
        }

        public static void Frame(float dt = 1f / 60f) => Engine.Frame(dt);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            var end = Time.s_unscaled + seconds - 1e-5;
            while (Time.s_unscaled < end) Engine.Frame(dt);
        }

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        public static void RegisterResource(string path, Object o)
        {
            s_resources[path] = o;
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (g) Engine.MarkAsset(g);
        }

        public static void MouseDown(Vector3 screenPos) => Input.Queue(screenPos, 1);
        public static void MouseMove(Vector3 screenPos) => Input.Queue(screenPos, 0);
        public static void MouseUp(Vector3 screenPos) => Input.Queue(screenPos, 2);
        public static void KeyDown(KeyCode k) => Input.Queue(Input.mousePosition, 0, k);
        public static void SetScreen(int w, int h) { Screen.width = w; Screen.height = h; }
    }
}
