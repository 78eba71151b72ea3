// Stand-in for the Unity engine (UnityEngine): Time, Input, Debug, Application, Screen, PlayerPrefs, Resources, audio, scenes, attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaled;
        static float s_timeScale = 1;
        public static float time => (float)s_time;
        public static float unscaledTime => (float)s_unscaled;
        /// <summary>
        /// Returns the same value as unscaledTime, which stays fixed for the whole frame. Unity
        /// instead reads the real clock again on each call.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_unscaled;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Max(0, value); }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * s_timeScale;
            s_time += deltaTime;
            s_unscaled += dt;
        }

        internal static void Reset() { s_time = s_unscaled = 0; s_timeScale = 1; deltaTime = unscaledDeltaTime = 0; frameCount = 0; }
    }

    public sealed class Input
    {
        internal static readonly List<Action> s_pending = new List<Action>();
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static bool s_held, s_down, s_up;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 is ever reported here. Unity also reports the right and middle buttons for
        /// 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && s_down;
        public static bool GetMouseButton(int button) => button == 0 && s_held;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_up;
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);

        internal static void Queue(Vector3 pos, int button, KeyCode key = KeyCode.None)
        {
            mousePosition = pos;
            s_pending.Add(() =>
            {
                mousePosition = pos;
                if (button == 1) { s_down = true; s_held = true; }
                if (button == 2) { s_up = true; s_held = false; }
                if (key != KeyCode.None) s_keys.Add(key);
            });
        }

        internal static void BeginFrame() { foreach (var a in s_pending.ToArray()) a(); s_pending.Clear(); }
        internal static void EndFrame() { s_down = s_up = false; s_keys.Clear(); }
        internal static void Reset() { EndFrame(); s_held = false; s_pending.Clear(); mousePosition = Vector3.zero; }
    }

    public class Debug
    {
        public static void Log(object message) => Host.log.Add(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Host.log.Add("Warning: " + message);
        public static void LogError(object message) => Host.log.Add("Error: " + message);
        public static void LogException(Exception exception) => LogError(exception);
    }

    public sealed class Application
    {
        /// <summary>
        /// The platform and the editor flag are fixed here. Unity reports the build that is
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static string streamingAssetsPath => Host.streamingAssetsPath;
        public static string persistentDataPath => Host.persistentDataPath;
        public static void OpenURL(string url) => Host.openedURLs.Add(url);
        public static void Quit() => Host.quit = true;
    }

    public sealed class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
    }

    public class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => s_values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0) => s_values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => s_values[key] = value;
        public static string GetString(string key, string defaultValue = "") => s_values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => s_values[key] = value ?? "";
        public static bool HasKey(string key) => s_values.ContainsKey(key);
        public static void DeleteKey(string key) => s_values.Remove(key);
        public static void DeleteAll() => s_values.Clear();
        /// <summary>
        /// Does nothing here, so values are kept only in memory for the life of the process. Unity
        /// writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    public sealed class Resources
    {
        public static Object Load(string path) => Host.s_resources.TryGetValue(path, out var o) && o ? o : null;
        public static T Load<T>(string path) where T : Object
        {
            var o = Load(path);
            if (o is T t) return t;
            return o is GameObject g && typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(Object)g.GetComponent(typeof(T)) : null;
        }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip(string name, float length) { m_name = name; this.length = length; }
        public float length { get; }
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] double m_start;
        [NonSerialized] bool m_playing;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying => m_playing && clip && isActiveAndEnabled && (loop || Time.s_unscaled - m_start < clip.length);
        public void Play() { if (!clip) return; m_playing = true; m_start = Time.s_unscaled; Host.sounds.Add(clip.name); }
        public void Stop() => m_playing = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
        /// <summary>
        /// volumeScale is ignored here. Unity scales the clip's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip) Host.sounds.Add(clip.name); }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// The constructor and Dispose do nothing, and GetStatic always gives the default value. On
        /// Android, Unity calls into the Java side.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { }
        public FieldType GetStatic<FieldType>(string fieldName) => default;
        public void Dispose() { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }
    public enum Space { World = 0, Self = 1 }

    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class HideInInspector : Attribute { }
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics { }
}
