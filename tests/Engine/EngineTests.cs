/*
 * Drives the simulated engine loop and checks the lifecycle message order, coroutine timing on the
 * simulated clock, hierarchy cloning, scene loading and prefab loading from data files. Recorder
 * writes every lifecycle message to one static list, so the order across objects shows in a single
 * sequence. Waiter stamps each coroutine stage with the frame count.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one global host (like the engine): tests that drive it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Engine
{
    public class Recorder : MonoBehaviour
    {
        /// <summary>
        /// Static so that messages from clones land in the same list; the test constructor clears
        /// it.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// These fields are what the cloning tests check: a plain value, references inside the
        /// hierarchy that a copy must remap, and a list that must be copied rather than shared.
        /// </summary>
        public int power;
        public Recorder buddy;
        public GameObject target;
        public List<int> values = new List<int>();
        /// <summary>
        /// Logging power shows whether fields were already set when Awake ran; a clone of a power-7
        /// object logs "Awake 7".
        /// </summary>
        private void Awake() { Log.Add("Awake " + power); }
        private void OnEnable() { Log.Add("OnEnable"); }
        private void Start() { Log.Add("Start"); }
        private void Update() { Log.Add("Update"); }
        private void LateUpdate() { Log.Add("LateUpdate"); }
        private void OnDisable() { Log.Add("OnDisable"); }
        private void OnDestroy() { Log.Add("OnDestroy"); }
    }

    public class Waiter : MonoBehaviour
    {
        public readonly List<string> Log = new List<string>();
        private IEnumerator Start()
        {
            Log.Add("start " + Time.frameCount);
            // With FrameStep at 0.1, a wait that starts on frame 1 ends on frame 6.
            yield return new WaitForSeconds(0.5f);
            Log.Add("waited " + Time.frameCount);
            // A nested IEnumerator runs to its end before this coroutine resumes; its yield null
            // costs one frame.
            yield return Inner();
            Log.Add("inner done " + Time.frameCount);
        }
        private IEnumerator Inner() { yield return null; Log.Add("inner " + Time.frameCount); }
    }

    public class EngineTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this reset runs before each one.
        /// </summary>
        public EngineTests() { EngineLoop.Reset(); Recorder.Log.Clear(); }

        [Fact]
        public void MessagesComeInTheEnginesOrder()
        {
            var go = new GameObject("a");
            var r = go.AddComponent<Recorder>();
            // AddComponent runs Awake and OnEnable at once; Start waits for the first Step.
            Assert.Equal(new[] { "Awake 0", "OnEnable" }, Recorder.Log);
            EngineLoop.Step();
            go.SetActive(false);
            go.SetActive(true);
            Object.Destroy(go);
            // Destroy is deferred, so the component still tests true until the frame is processed.
            Assert.True(r);
            EngineLoop.Step();
            Assert.False(r);
            Assert.True(r == null);
            // In the second frame Update and LateUpdate run before OnDisable and OnDestroy, so the
            // destroy takes effect after the updates.
            Assert.Equal(new[] { "Awake 0", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnEnable",
                "Update", "LateUpdate", "OnDisable", "OnDestroy" }, Recorder.Log);
        }

        [Fact]
        public void CoroutinesWaitOnTheSimulatedClock()
        {
            EngineLoop.FrameStep = 0.1f;
            var w = new GameObject().AddComponent<Waiter>();
            EngineLoop.Run(8);
            // Starts on frame 1, resumes on frame 6 after 0.5 s, and reaches frame 7 through the
            // inner yield null; the outer coroutine resumes in that same frame.
            Assert.Equal(new[] { "start 1", "waited 6", "inner 7", "inner done 7" }, w.Log);
            // Eight steps of 0.1 s bring Time.time to 0.8.
            Assert.Equal(0.8f, Time.time, 3);
        }

        [Fact]
        public void InstantiateCopiesTheHierarchyAndRemapsReferences()
        {
            var root = new GameObject("root");
            var child = new GameObject("child");
            child.transform.SetParent(root.transform);
            var a = root.AddComponent<Recorder>();
            var b = child.AddComponent<Recorder>();
            a.power = 7; a.buddy = b; a.target = child; a.values.Add(3);
            b.buddy = a;
            // Cleared so that only the copy's messages are checked.
            Recorder.Log.Clear();

            var copy = Object.Instantiate(root);
            var ca = copy.GetComponent<Recorder>();
            var cb = copy.transform.GetChild(0).GetComponent<Recorder>();
            Assert.Equal("root(Clone)", copy.name);
            Assert.Equal(7, ca.power);
            // References to objects inside the copied hierarchy must point at the copies, not the
            // originals.
            Assert.Same(cb, ca.buddy);
            Assert.Same(ca, cb.buddy);
            Assert.Same(cb.gameObject, ca.target);
            Assert.NotSame(a.values, ca.values);
            Assert.Equal(new[] { 3 }, ca.values);
            // Awake runs parent first, with the copied field values already in place.
            Assert.Equal(new[] { "Awake 7", "OnEnable", "Awake 0", "OnEnable" }, Recorder.Log);
        }

        [Fact]
        public void SceneLoadKeepsOnlyDontDestroyOnLoadObjects()
        {
            var kept = new GameObject("kept");
            Object.DontDestroyOnLoad(kept);
            var dropped = new GameObject("dropped");
            string loaded = null;
            SceneManager.sceneLoaded += (s, m) => loaded = s.name;
            var op = SceneManager.LoadSceneAsync("Menu");
            // The load finishes only on the next Step, which is also when sceneLoaded fires.
            Assert.False(op.isDone);
            EngineLoop.Step();
            Assert.True(op.isDone);
            Assert.Equal("Menu", loaded);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.True(kept);
            Assert.False(dropped);
        }

        [Fact]
        public void ResourcesLoadBuildsAPrefabFromItsDataFile()
        {
            // Puts this source folder's Resources directory at the front of the search list.
            EngineLoop.ResourceFolders.Insert(0, Path.Combine(Here(), "Resources"));
            Assert.Null(Resources.Load<GameObject>("Test/Missing"));
            var template = Resources.Load<GameObject>("Test/Pair");
            // Loading a template alone wakes no component.
            Assert.Empty(Recorder.Log);

            var go = Object.Instantiate(template);
            var r = go.GetComponent<Recorder>();
            Assert.Equal(5, r.power);
            Assert.Equal(new[] { 1, 2 }, r.values);
            Assert.Same(go.transform.Find("Other").GetComponent<Recorder>(), r.buddy);
            Assert.Equal(new Vector3(1, 2, 0), go.transform.localPosition);
            // Only instantiation runs Awake and OnEnable, with the data file's values already in
            // place.
            Assert.Equal(new[] { "Awake 5", "OnEnable", "Awake 0", "OnEnable" }, Recorder.Log);
        }

        /// <summary>
        /// CallerFilePath supplies the calling source file's path.
        /// </summary>
        static string Here([CallerFilePath] string path = "") { return Path.GetDirectoryName(path); }
    }
}
