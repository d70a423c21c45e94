// Stand-in for the Unity engine: Time, Debug, Application, PlayerPrefs, Screen, Input, SystemInfo and their enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>The simulated clock that EngineLoop advances by one FrameStep per frame.</summary>
    public static class Time
    {
        public static float time { get { return (float)EngineLoop.time; } }
        public static float deltaTime { get { return EngineLoop.deltaTime; } }
        public static float unscaledDeltaTime { get { return EngineLoop.unscaledDeltaTime; } }
        /// <summary>FixedUpdate runs once per frame, so its step is the frame step.</summary>
        public static float fixedDeltaTime { get { return EngineLoop.FrameStep; } }
        /// <summary>
        /// This reads the simulated unscaled clock, not the wall clock that Unity's
        /// realtimeSinceStartup follows.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)EngineLoop.unscaledTime; } }
        public static int frameCount { get { return EngineLoop.frame; } }
        public static float timeScale { get { return EngineLoop.timeScale; } set { EngineLoop.timeScale = value; } }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages are written to standard output, or to standard error for errors and exceptions,
        /// rather than to Unity's player or Editor log.
        /// </summary>
        static void Write(string level, object message, bool error)
        {
            var line = "[" + level + "] " + (message ?? "Null");
            if (error) Console.Error.WriteLine(line); else Console.WriteLine(line);
        }
        public static void Log(object message) { Write("Log", message, false); }
        /// <summary>
        /// Each overload that takes a context object drops it, unlike Unity, which uses it to
        /// highlight that object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write("Warning", message, false); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write("Error", message, true); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write("Exception", exception, true); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(CultureInfo.InvariantCulture, format, args)); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        /// <summary>The environment variable that names the folder behind persistentDataPath.</summary>
        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// These are fixed values: the platform, language, identifier, version and reachability
        /// never change here, while Unity reports the running device, its language and the app's
        /// build settings.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string identifier { get { return "com.standin.cardgame"; } }
        public static string version { get { return "1.0"; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>UNITY_PERSISTENT_DATA_PATH if set, else a folder under the system's temp folder; created on first read.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "unity-standin", identifier);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// This only logs the URL, while Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        /// <summary>Ends the frame loop: OnApplicationQuit is sent at the end of the current frame.</summary>
        public static void Quit() { EngineLoop.RequestQuit(); }
    }

    /// <summary>Kept on disk between runs, as the engine keeps them: one file in the persistent data folder, read at the
    /// first access and written by Save and at quit. EngineLoop.Reset forgets what was read, so the next access reads anew.</summary>
    public static class PlayerPrefs
    {
        sealed class Stored
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Dictionary<string, object> loaded;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, object> values
        {
            get
            {
                if (loaded != null) return loaded;
                loaded = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return loaded;
                var stored = JsonSerializer.Deserialize<Stored>(File.ReadAllText(FilePath));
                foreach (var p in stored.Ints) loaded[p.Key] = p.Value;
                foreach (var p in stored.Floats) loaded[p.Key] = p.Value;
                foreach (var p in stored.Strings) loaded[p.Key] = p.Value;
                return loaded;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }

        public static void Save()
        {
            if (loaded == null) return;
            var stored = new Stored();
            foreach (var p in loaded)
            {
                if (p.Value is int i) stored.Ints[p.Key] = i;
                else if (p.Value is float f) stored.Floats[p.Key] = f;
                else stored.Strings[p.Key] = (string)p.Value;
            }
            File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
        }

        internal static void Forget() { loaded = null; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed portrait size that code can overwrite, while Unity's width and height
        /// are read-only and follow the actual screen.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A = 97, R = 114, Mouse0 = 323, Mouse1, Mouse2 }

    /// <summary>No keyboard, mouse or touch: nothing is ever pressed.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKeyUp(string name) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public static class SystemInfo
    {
        /// <summary>The stand-in renders nothing, so every render texture format is as good as any.</summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }
}
