// Stand-in for the Unity engine: the frame loop with its simulated clock, message dispatch, coroutines, and the reset that tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player loop does, driven by the start program and the tests.
    /// Each <see cref="Step"/> is one frame of <see cref="FrameStep"/> simulated seconds: scene loads, Start,
    /// FixedUpdate, Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, then the Destroy calls that fell due.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Simulated seconds per frame (Time.deltaTime at timeScale 1).</summary>
        public static float FrameStep = 1f / 60f;
        /// <summary>When set, each frame also lasts FrameStep on the wall clock (for the start program and live sockets).</summary>
        public static bool RealTime;
        /// <summary>True once Application.Quit has run its frame out and OnApplicationQuit was sent.</summary>
        public static bool QuitRequested { get; private set; }
        /// <summary>Exceptions that scripts threw inside messages and coroutines (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Folders that Resources.Load reads, first match wins; by default the output folder's Assets/Resources.</summary>
        public static readonly List<string> ResourceFolders = new List<string>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double at)> pendingDestroy = new List<(Object, double)>();
        internal static GameObject constructing;
        internal static int suspend;
        static bool inFrame, quitPending;

        internal static int frame;
        internal static double time, unscaledTime;
        internal static float deltaTime, unscaledDeltaTime, timeScale = 1f;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at; }

        static EngineLoop() { Reset(); }

        // ---- the loop ----
        public static void Step()
        {
            inFrame = true;
            frame++;
            // Both deltas are the fixed FrameStep, with deltaTime scaled by timeScale, so every
            // frame lasts the same simulated time. Unity instead measures each frame's deltaTime
            // from the real time the previous frame took.
            unscaledDeltaTime = FrameStep; deltaTime = FrameStep * timeScale;
            time += deltaTime; unscaledTime += FrameStep;
            SceneManager.LoadPending();
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.onEnableSent && !mb.started)
                {
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
                }
            // FixedUpdate runs exactly once per frame here, after Start and before Update. Unity
            // instead runs it zero or more times per frame to keep pace with its fixed timestep.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.owner) Send(i.owner, i.method);
            }
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            ResumeCoroutines(true);
            foreach (var d in pendingDestroy.Where(d => d.at <= time).ToList()) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            inFrame = false;
            if (quitPending) Quit();
            if (RealTime)
            {
                var ahead = unscaledTime - paceOrigin - wall.Elapsed.TotalSeconds;
                if (Math.Abs(ahead) > 0.5) { paceOrigin = unscaledTime; wall.Restart(); }
                else if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }
        static readonly System.Diagnostics.Stopwatch wall = System.Diagnostics.Stopwatch.StartNew();
        static double paceOrigin = double.NegativeInfinity;

        public static void Run(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Step(); }

        /// <summary>Steps until the condition holds (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Step(); }
            return condition();
        }

        /// <summary>Steps until the simulated clock has moved on by the given seconds.</summary>
        public static void RunFor(float seconds)
        {
            double end = unscaledTime + seconds - 1e-6;
            while (unscaledTime < end && !QuitRequested) Step();
        }

        /// <summary>Steps until Application.Quit or maxFrames; returns the frames run.</summary>
        public static int RunUntilQuit(int maxFrames = int.MaxValue)
        {
            int n = 0;
            while (!QuitRequested && n < maxFrames) { Step(); n++; }
            return n;
        }

        /// <summary>Sends OnApplicationPause(paused) as the engine does when the app goes to the background and back.</summary>
        public static void Pause(bool paused) { BroadcastAll("OnApplicationPause", paused); }
        /// <summary>Sends OnApplicationFocus(focused).</summary>
        public static void Focus(bool focused) { BroadcastAll("OnApplicationFocus", focused); }

        /// <summary>Between tests: destroys every object, clears coroutines, scenes, resource cache, forgets the PlayerPrefs read (not their file), and resets the clock and Random.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            frame = 0; time = unscaledTime = 0; deltaTime = unscaledDeltaTime = 0; timeScale = 1f;
            FrameStep = 1f / 60f;
            QuitRequested = quitPending = false; inFrame = false; suspend = 0; RealTime = false;
            paceOrigin = double.NegativeInfinity;
            Exceptions.Clear();
            ResourceFolders.Clear();
            ResourceFolders.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"));
            PlayerPrefs.Forget();
            SceneManager.Reset();
            Resources.ClearCache();
            Random.InitState(0);
            Application.targetFrameRate = -1;
        }

        internal static void RequestQuit()
        {
            if (inFrame) quitPending = true; else Quit();
        }
        static void Quit()
        {
            quitPending = false;
            BroadcastAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition && (x.GetParameters().Length == 0 || x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(bool)))
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message method by name, as the engine does (private ones too); exceptions are logged.</summary>
        internal static object Send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg ?? false }); }
            catch (TargetInvocationException e) { Log(e.InnerException); return null; }
        }

        static void Log(Exception e) { Exceptions.Add(e); Debug.LogException(e); }

        static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.onEnableSent) Send(mb, message);
        }
        static void BroadcastAll(string message, object arg)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Send(mb, message, arg);
        }

        /// <summary>A GameObject's activeInHierarchy changed: Awake/OnEnable or OnDisable down its active part.</summary>
        internal static void Activate(GameObject g, bool active)
        {
            if (suspend > 0 || g.asset) return;
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb) Activate(mb, active);
            foreach (Transform child in g.transform) if (child.gameObject.activeSelf) Activate(child.gameObject, active);
        }

        internal static void Activate(MonoBehaviour mb, bool active)
        {
            if (suspend > 0 || mb.go.asset || mb.destroyed) return;
            if (active)
            {
                if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); if (mb.destroyed || !mb.go.activeInHierarchy) return; }
                if (mb.m_enabled && !mb.onEnableSent) { mb.onEnableSent = true; Send(mb, "OnEnable"); }
            }
            else
            {
                if (mb.onEnableSent) { mb.onEnableSent = false; Send(mb, "OnDisable"); }
                if (!mb.go.activeInHierarchy) StopCoroutines(mb, c => true);
            }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj) pendingDestroy.Add((obj, time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                Teardown(g);
                g.transform.m_parent?.children.Remove(g.transform);
                g.transform.m_parent = null;
            }
            else if (obj is Transform) Debug.LogError("Destroying the Transform component is not allowed; destroy its GameObject.");
            else if (obj is Component c) { TeardownComponent(c); c.go.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void Teardown(GameObject g)
        {
            foreach (var c in g.components.ToArray()) TeardownComponent(c);
            foreach (Transform child in g.transform) Teardown(child.gameObject);
            g.destroyed = true;
            objects.Remove(g);
        }

        static void TeardownComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableSent) { mb.onEnableSent = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                StopCoroutines(mb, x => true);
                invokes.RemoveAll(i => i.owner == mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        /// <summary>Prefab templates: take a freshly built hierarchy out of the scene and out of the message flow.</summary>
        internal static void MakeAsset(GameObject g)
        {
            g.asset = true;
            objects.Remove(g);
            foreach (var c in g.components) if (c is MonoBehaviour mb) behaviours.Remove(mb);
            foreach (Transform child in g.transform) MakeAsset(child.gameObject);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); return; }
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Log(ex); c.done = true; coroutines.Remove(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.wait = y; c.waitFrame = frame;
                if (y is WaitForSeconds w) c.waitUntil = (float)time + w.seconds;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.go.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || frame <= c.waitFrame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return time >= c.waitUntil - 1e-6;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
    }
}
