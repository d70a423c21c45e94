// Stand-in for the Unity engine: Object (names, ids, copies, destruction, the engine's null), ScriptableObject, UnityException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int lastId;
        int id = ++lastId;
        internal bool destroyed;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            return aa && ba ? ReferenceEquals(a, b) : aa == ba;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        // ---- copies ----
        public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, position, rotation); }

        // ---- destruction ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { EngineLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, so this call behaves the same as the one-argument
        /// form; Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { EngineLoop.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineLoop.objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            var arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }

        // ---- the copy: a GameObject with its children and components, references inside remapped ----
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy;
                // Other objects, such as a Material or a Texture, are copied here by a shallow
                // member-wise clone, so reference fields like a material's table of property
                // values stay shared with the original; Unity's copy is independent of the
                // original.
                if (original is ScriptableObject) { copy = ScriptableObject.CreateInstance(original.GetType()); CopyFields(original, copy, new Dictionary<Object, Object>(), 0); }
                else { copy = (Object)original.MemberwiseClone(); copy.id = ++lastId; }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            EngineLoop.suspend++;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map, null);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
                root.name = srcGo.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldStays);
                if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
            }
            finally { EngineLoop.suspend--; }
            if (root.activeInHierarchy) EngineLoop.Activate(root, true);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map, Transform parent)
        {
            var d = new GameObject(s.name);
            d.activeSelfRaw = s.activeSelf; d.tag = s.tag; d.layer = s.layer; d.hideFlags = s.hideFlags;
            map[s] = d;
            if (s.transform is RectTransform) d.AddComponent<RectTransform>();
            d.transform.CopyFrom(s.transform);
            map[s.transform] = d.transform;
            if (parent != null) d.transform.SetParent(parent, false);
            foreach (var c in s.components)
            {
                if (c is Transform) continue;
                var n = d.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                map[c] = n;
            }
            foreach (Transform child in s.transform) CloneTree(child.gameObject, map, d.transform);
            return d;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (CopyValue(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
                }
            }
        }

        // The engine serializes values, engine objects (by reference), arrays, lists and [Serializable] classes; nothing else is copied.
        static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type) || depth > 7) return false;
            // A null field stays null in the copy here, whereas Unity's serializer fills a field
            // whose type is a [Serializable] class with a new instance.
            if (value == null) return !type.IsInterface;
            if (value is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            var vt = value.GetType();
            if (vt.IsValueType || value is string) return true;
            if (vt.IsArray)
            {
                var a = (Array)value; var et = vt.GetElementType();
                var n = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { if (!CopyValue(a.GetValue(i), et, map, depth + 1, out var e)) return false; n.SetValue(e, i); }
                result = n; return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0];
                var n = (IList)Activator.CreateInstance(vt);
                foreach (var x in (IList)value) { if (!CopyValue(x, et, map, depth + 1, out var e)) return false; n.Add(e); }
                result = n; return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !vt.IsGenericType && vt.Namespace != "System" && !typeof(IEnumerable).IsAssignableFrom(vt))
            {
                var n = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(vt, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(value, n, map, depth + 1);
                result = n; return true;
            }
            return false;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { var o = (ScriptableObject)Activator.CreateInstance(type, true); o.name = ""; return o; }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
