// Stand-in for the Unity engine: Resources.Load over the project's data files, TextAsset, AssetBundle, WWW and Caching.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    /// <summary>
    /// Reads what the project ships under Assets/Resources (copied beside the program, see EngineLoop.ResourceFolders):
    /// <c>path.prefab.json</c> gives a GameObject template, <c>path.asset.json</c> a ScriptableObject,
    /// <c>path.txt/.json/.xml/.bytes/.csv</c> a TextAsset. Anything else is null, as for a missing asset.
    /// </summary>
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var type = systemTypeInstance ?? typeof(Object);
            Object found = null;
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
                found = Cached(path + ".prefab.json", f => PrefabLoader.Build(f));
            if (found == null && (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type)))
                found = Cached(path + ".asset.json", f => PrefabLoader.BuildAsset(f));
            if (found == null && type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in textExtensions)
                    if ((found = Cached(path + ext, f => new TextAsset(File.ReadAllBytes(f), Path.GetFileName(path)))) != null) break;
            if (found is GameObject go && type != typeof(GameObject) && type != typeof(Object))
                return go.GetComponent(type) as Object;
            return type.IsInstanceOfType(found) ? found : null;
        }

        public static void UnloadUnusedAssets() { }

        static Object Cached(string relative, Func<string, Object> make)
        {
            if (cache.TryGetValue(relative, out var o)) return o;
            foreach (var folder in EngineLoop.ResourceFolders)
            {
                var file = Path.Combine(folder, relative);
                if (File.Exists(file)) return cache[relative] = make(file);
            }
            return null;
        }

        internal static void ClearCache() { cache.Clear(); }
    }

    /// <summary>
    /// Builds prefab templates and ScriptableObjects from their JSON data files. A prefab file is one GameObject:
    /// <c>{"name", "active", "tag", "layer", "components": [{"type", "enabled", "fields": {...}}], "children": [...]}</c>.
    /// Field values: numbers, strings, bools, enums (name or number), arrays for lists and for vectors/colors/rects
    /// (their fields in order), objects for [Serializable] classes, <c>{"ref": "Child/Path"}</c> for an object or
    /// component of the same prefab ("" is the root), <c>{"resource": "Path"}</c> for another resource.
    /// </summary>
    static class PrefabLoader
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Build(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var fields = new List<(object target, JsonElement values)>();
            GameObject root;
            EngineLoop.suspend++;
            try
            {
                root = MakeObject(doc.RootElement, null, fields);
                foreach (var f in fields) SetMembers(f.target, f.values, root);
                EngineLoop.MakeAsset(root);
            }
            catch (Exception e) when (!(e is InvalidDataException)) { throw new InvalidDataException(file + ": " + e.Message, e); }
            finally { EngineLoop.suspend--; }
            return root;
        }

        internal static ScriptableObject BuildAsset(string file)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var e = doc.RootElement;
            var so = ScriptableObject.CreateInstance(FindType(e.GetProperty("type").GetString()));
            so.name = Path.GetFileName(file).Replace(".asset.json", "");
            if (e.TryGetProperty("fields", out var f)) SetMembers(so, f, null);
            return so;
        }

        static GameObject MakeObject(JsonElement e, Transform parent, List<(object, JsonElement)> fields)
        {
            var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("active", out var a)) go.activeSelfRaw = a.GetBoolean();
            if (e.TryGetProperty("tag", out var t)) go.tag = t.GetString();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            var claimed = new HashSet<Component>();
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    var type = FindType(c.GetProperty("type").GetString());
                    var comp = go.components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x) || x is Transform && typeof(Transform).IsAssignableFrom(type))
                        ?? go.AddComponent(type);
                    if (comp is Transform) comp = go.AddComponent(type);
                    claimed.Add(comp);
                    if (c.TryGetProperty("enabled", out var en) && comp is Behaviour b) b.m_enabled = en.GetBoolean();
                    if (c.TryGetProperty("fields", out var f)) fields.Add((comp, f));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) MakeObject(child, go.transform, fields);
            return go;
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null); } })
                .Where(x => typeof(Component).IsAssignableFrom(x) || typeof(ScriptableObject).IsAssignableFrom(x)).ToList();
            var match = all.Where(x => x.FullName == name).ToList();
            if (match.Count == 0) match = all.Where(x => x.Name == name).ToList();
            if (match.Count != 1) throw new InvalidDataException((match.Count == 0 ? "no component type " : "ambiguous component type ") + name);
            return types[name] = match[0];
        }

        static void SetMembers(object target, JsonElement values, GameObject root)
        {
            foreach (var p in values.EnumerateObject())
            {
                FieldInfo field = null; PropertyInfo prop = null;
                for (var t = target.GetType(); t != null && field == null && prop == null; t = t.BaseType)
                {
                    field = t.GetField(p.Name, All | BindingFlags.DeclaredOnly);
                    if (field == null) { prop = t.GetProperty(p.Name, All | BindingFlags.DeclaredOnly); if (prop != null && !prop.CanWrite) prop = null; }
                }
                if (field != null) field.SetValue(target, Convert(p.Value, field.FieldType, root));
                else if (prop != null) prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
                else throw new InvalidDataException(target.GetType().Name + " has no field " + p.Name);
            }
        }

        static object Convert(JsonElement e, Type t, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("ref", out var r)) return Reference(root, r.GetString(), t);
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("resource", out var res)) return Resources.Load(res.GetString(), t);
            if (t == typeof(string)) return e.GetString();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Convert(x, t.GetElementType(), root)).ToList();
                var arr = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
                return list;
            }
            var o = t.IsValueType || t.GetConstructor(All, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            if (e.ValueKind == JsonValueKind.Array)
            {
                if (o is Color) o = new Color(0, 0, 0, 1);
                var fs = t.GetFields(All);
                int i = 0;
                foreach (var x in e.EnumerateArray()) { fs[i].SetValue(o, Convert(x, fs[i].FieldType, root)); i++; }
            }
            else SetMembers(o, e, root);
            return o;
        }

        static object Reference(GameObject root, string path, Type t)
        {
            if (root == null) throw new InvalidDataException("a ref outside a prefab: " + path);
            var tr = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (tr == null) throw new InvalidDataException("no object " + path + " in the prefab");
            if (t == typeof(GameObject)) return tr.gameObject;
            return tr.gameObject.GetComponent(t) ?? throw new InvalidDataException("no " + t.Name + " on " + path);
        }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public bool Contains(string name) { return assets.ContainsKey(name); }
        public T LoadAsset<T>(string name) where T : Object { return assets.TryGetValue(name, out var o) ? o as T : null; }
    }

    /// <summary>No network in the stand-in: a request finishes at once, with an error.</summary>
    public class WWW : CustomYieldInstruction
    {
        public string url { get; }
        public string error { get; }
        public bool isDone { get { return true; } }
        public AssetBundle assetBundle { get { return null; } }
        public WWW(string url) { this.url = url; error = "Cannot connect to destination host (the stand-in engine downloads nothing): '" + url + "'"; }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public override bool keepWaiting { get { return false; } }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
    }
}
