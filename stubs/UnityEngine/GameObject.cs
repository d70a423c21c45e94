// Stand-in for the Unity engine: GameObject, Component and Behaviour (the component hierarchy, activation, lookup).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true;
        /// <summary>
        /// Templates made this way are left out of the behaviour list in CreateComponent, so their
        /// scripts never get Awake, Update or other messages.
        /// </summary>
        internal bool asset;        // a template loaded by Resources: in no scene, receives no messages
        internal bool keepOnLoad;   // DontDestroyOnLoad (read on root objects)

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            EngineLoop.objects.Add(this);
            CreateComponent(typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return components.Count > 0 ? (Transform)components[0] : null; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws a UnityException when a script sets a
        /// tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool CompareTag(string tag) { return this.tag == tag; }
        public bool activeSelf { get { return activeSelfRaw; } }
        public bool activeInHierarchy
        {
            get { for (var t = transform; t != null; t = t.parent) if (!t.gameObject.activeSelfRaw) return false; return !destroyed; }
        }

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            bool was = activeInHierarchy;
            activeSelfRaw = value;
            if (was != activeInHierarchy) EngineLoop.Activate(this, !was);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that matches nothing gives an empty array here, and null from the single-object
        /// finders above. Unity throws a UnityException when the tag is not defined in the project
        /// at all.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (!(transform is RectTransform)) MakeRectTransform();
                return transform;
            }
            if (type == typeof(Transform)) return transform;
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component " + type.Name + " to " + name + ": it allows only one.");
                return null;
            }
            var c = CreateComponent(type);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineLoop.Activate(mb, true);
            return c;
        }

        void MakeRectTransform()
        {
            var old = transform;
            var previous = EngineLoop.constructing;
            EngineLoop.constructing = this;
            var rt = new RectTransform();
            EngineLoop.constructing = previous;
            rt.CopyFrom(old);
            old.ReplaceWith(rt);
            components[0] = rt;
            old.destroyed = true;
        }

        internal Component CreateComponent(Type type)
        {
            Component c;
            var previous = EngineLoop.constructing;
            EngineLoop.constructing = this;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { EngineLoop.constructing = previous; }
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && !asset) EngineLoop.behaviours.Add(mb);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            list.AddRange(g.components.OfType<T>());
            foreach (Transform child in g.transform) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

    }

    public class Component : Object
    {
        internal GameObject go;

        public Component() { go = EngineLoop.constructing; }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string tag) { return go.CompareTag(tag); }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy) EngineLoop.Activate(mb, value);
            }
        }
    }
}
