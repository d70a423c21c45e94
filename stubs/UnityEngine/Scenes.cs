// Stand-in for the Unity engine: scenes by name with no content (SceneManager, Scene, LoadSceneMode, AsyncOperation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        public string name { get; internal set; }
        public bool IsValid() { return handle != 0; }
        public bool Equals(Scene o) { return handle == o.handle; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
    }

    /// <summary>
    /// A scene is only a name: loading one ends the objects of the old scene (but those kept by DontDestroyOnLoad)
    /// at the start of the next frame, then raises activeSceneChanged and sceneLoaded.
    /// </summary>
    public static class SceneManager
    {
        static Scene active;
        static int lastHandle;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending.Add((sceneName, mode, null)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        internal static void LoadPending()
        {
            foreach (var p in pending.ToList())
            {
                pending.Remove(p);
                var scene = new Scene { name = p.name, handle = ++lastHandle };
                // The engine's own line: scenes have no content here, so the log shows where the game is.
                Console.WriteLine("[Engine] Scene loaded: " + p.name);
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (var g in EngineLoop.objects.ToList())
                        if (g.transform.parent == null && !g.keepOnLoad) Object.DestroyImmediate(g);
                    var old = active;
                    active = scene;
                    activeSceneChanged?.Invoke(old, scene);
                }
                sceneLoaded?.Invoke(scene, p.mode);
                p.op?.Complete();
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            active = new Scene { name = "Boot", handle = ++lastHandle };
        }
    }
}
