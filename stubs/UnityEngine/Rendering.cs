// Stand-in for the Unity engine: sprites, textures, materials, renderers, cameras, canvases, particles and fonts; they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGB1555 = 5, RGB565 = 4, R8 = 16 }
    public enum ParticleSystemGradientMode { Color = 0 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture { }

    public class RenderTexture : Texture
    {
        bool created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.format = format;
        }
        public RenderTextureFormat format { get; set; }
        /// <summary>
        /// Create only sets a flag here and allocates no pixel storage, whereas Unity creates the
        /// texture on the graphics device.
        /// </summary>
        public bool Create() { created = true; return true; }
        public bool IsCreated() { return created; }
        public void Release() { created = false; }
    }

    /// <summary>A rectangle of a texture; pivot is kept in pixels from the rectangle's lower left corner, as the engine does.</summary>
    public sealed class Sprite : Object
    {
        internal Texture2D m_Texture;
        internal Rect m_Rect;
        internal Vector2 m_Pivot;
        internal float m_PixelsPerUnit = 100f;

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        /// <summary>The sprite's extent in its own local units, around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = m_Rect.size / m_PixelsPerUnit;
                var center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        /// <summary>pivot is normalized: (0.5, 0.5) is the centre of rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            // extrude and meshType are ignored here, and bounds always cover the whole rect; Unity
            // uses them to build the sprite's mesh. As a worked example, a 200 by 100 rect with
            // pivot (0.5, 0.5) stores a pivot of (100, 50) pixels.
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = Vector2.Scale(pivot, rect.size), m_PixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        /// <summary>The project's shaders are assets of the engine's build; a name gives the one shader object of that name.</summary>
        public static Shader Find(string name)
        {
            // An unknown name still gets a new shader here, so Find never returns null; Unity
            // returns null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        /// <summary>Nothing is drawn, so every shader can run here.</summary>
        public bool isSupported { get { return true; } }

        /// <summary>One id per property name, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out var id)) propertyIds[name] = id = propertyIds.Count + 1;
                return id;
            }
        }
    }

    /// <summary>Holds the property values set on it, by property id.</summary>
    public class Material : Object
    {
        Dictionary<int, object> values = new Dictionary<int, object>();

        /// <summary>A material asset that a prefab's data file names (<c>{}</c>): no shader and no values yet.</summary>
        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<int, object>(source.values);
        }

        public Shader shader { get; set; }

        T Get<T>(int id) { return values.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] int m_SortingOrder, m_SortingLayerID;
        bool m_OwnMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_OwnMaterial = false; } }
        /// <summary>This renderer's own copy of the shared material, made on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!m_OwnMaterial && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; m_OwnMaterial = true; }
                return m_Material;
            }
            set { m_Material = value; m_OwnMaterial = false; }
        }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        /// <summary>The world-space box around what it draws.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }

        /// <summary>The sprite's bounds, mirrored by flipX, placed and scaled by the transform (rotation ignored for the size).</summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return base.bounds;
                var local = m_Sprite.bounds;
                var center = local.center;
                if (m_FlipX) center.x = -center.x;
                // A rotated sprite keeps its unrotated width and height here, whereas Unity's
                // world box grows to enclose the rotated corners. For example, a 1 by 1 sprite
                // turned 45 degrees stays 1 by 1 here, but is about 1.41 by 1.41 in Unity.
                var s = Vector3.Scale(local.size, transform.lossyScale);
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get { return m_Origin; } }
        public Vector3 direction { get { return m_Direction; } }
    }

    /// <summary>
    /// Draws nothing; its conversions between screen and world are computed from its transform, its viewport on the
    /// screen (or on its target texture), and its projection: orthographic (orthographicSize is half the view's height)
    /// or perspective (fieldOfView is the vertical angle in degrees).
    /// </summary>
    public class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f, m_FieldOfView = 60f, m_NearClipPlane = 0.3f;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera tagged "MainCamera" among the active objects.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        /// <summary>The viewport, normalized to the target.</summary>
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }
        public float aspect { get { var r = pixelRect; return r.width / r.height; } }

        /// <summary>Drawing is not done here.</summary>
        public void Render() { }

        // World units per half the viewport's height, at a given distance in front of the camera.
        float HalfHeight(float depth) { return m_Orthographic ? m_OrthographicSize : depth * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var r = pixelRect;
            float k = HalfHeight(position.z) / (r.height * 0.5f);
            var local = new Vector3((position.x - r.center.x) * k, (position.y - r.center.y) * k, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float k = (r.height * 0.5f) / HalfHeight(local.z);
            return new Vector3(r.center.x + local.x * k, r.center.y + local.y * k, local.z);
        }

        /// <summary>The ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            return new Ray(origin, m_Orthographic ? transform.rotation * Vector3.forward : origin - transform.position);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With no camera (an overlay canvas) world space is screen space.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    public class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder, m_SortingLayerID;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] Camera m_Camera;

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        /// <summary>Nothing is laid out or drawn here, so nothing is pending.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    public struct SortingLayer
    {
        /// <summary>The project's sorting layers are in its settings, which are not written here: only the built-in one, id 0, has a name.</summary>
        public static string IDToName(int id) { return id == 0 ? "Default" : ""; }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] float m_StartSize = 1f, m_StartRotationZMultiplier = 1f, m_SimulationSpeed = 1f;
        [SerializeField] MinMaxGradient m_StartColor = Color.white;
        [SerializeField] int m_MaxParticles = 1000;

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>A handle onto its particle system's main settings: writes go through to the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startSize { get { return ps.m_StartSize; } set { ps.m_StartSize = value; } }
            public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
            public float startRotationZMultiplier { get { return ps.m_StartRotationZMultiplier; } set { ps.m_StartRotationZMultiplier = value; } }
            public float simulationSpeed { get { return ps.m_SimulationSpeed; } set { ps.m_SimulationSpeed = value; } }
            public int maxParticles { get { return ps.m_MaxParticles; } set { ps.m_MaxParticles = value; } }
            public float gravityModifierMultiplier { get { return ps.Get(Gravity); } set { ps.Set(Gravity, value); } }
            /// <summary>
            /// startSize and startSizeMultiplier are stored separately here, so setting one leaves
            /// the other unchanged; in Unity, with a constant start size, both read the same value.
            /// </summary>
            public float startSizeMultiplier { get { return ps.Get(StartSize); } set { ps.Set(StartSize, value); } }
            public float startSpeedMultiplier { get { return ps.Get(StartSpeed); } set { ps.Set(StartSpeed, value); } }
        }

        public MainModule main { get { return new MainModule(this); } }

        // The module values that src/ scales, kept by index; each starts at 1.
        const int Gravity = 0, StartSize = 1, StartSpeed = 2, Rate = 3, Radius = 4, VelocityX = 5, VelocityY = 6, VelocityZ = 7, Limit = 8,
            Inherit = 9, ForceX = 10, ForceY = 11, ForceZ = 12, SizeOverLife = 13, SizeBySpeedValue = 14, CollisionRadius = 15, TrailWidth = 16;
        /// <summary>
        /// Every multiplier here starts at 1, whereas a new Unity particle system starts with, for
        /// example, a start speed of 5, an emission rate over time of 10 and a gravity modifier of
        /// 0.
        /// </summary>
        [SerializeField] float[] m_ModuleValues = Enumerable.Repeat(1f, 17).ToArray();
        float Get(int i) { return m_ModuleValues[i]; }
        void Set(int i, float v) { m_ModuleValues[i] = v; }

        /// <summary>Handles onto the other modules' values: writes go through to the system.</summary>
        public struct EmissionModule { readonly ParticleSystem ps; internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public float rateOverTimeMultiplier { get { return ps.Get(Rate); } set { ps.Set(Rate, value); } } }
        public struct ShapeModule { readonly ParticleSystem ps; internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get { return ps.Get(Radius); } set { ps.Set(Radius, value); } } }
        public struct VelocityOverLifetimeModule { readonly ParticleSystem ps; internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public float xMultiplier { get { return ps.Get(VelocityX); } set { ps.Set(VelocityX, value); } }
            public float yMultiplier { get { return ps.Get(VelocityY); } set { ps.Set(VelocityY, value); } }
            public float zMultiplier { get { return ps.Get(VelocityZ); } set { ps.Set(VelocityZ, value); } } }
        public struct LimitVelocityOverLifetimeModule { readonly ParticleSystem ps; internal LimitVelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public float limitMultiplier { get { return ps.Get(Limit); } set { ps.Set(Limit, value); } } }
        public struct InheritVelocityModule { readonly ParticleSystem ps; internal InheritVelocityModule(ParticleSystem ps) { this.ps = ps; }
            public float curveMultiplier { get { return ps.Get(Inherit); } set { ps.Set(Inherit, value); } } }
        public struct ForceOverLifetimeModule { readonly ParticleSystem ps; internal ForceOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public float xMultiplier { get { return ps.Get(ForceX); } set { ps.Set(ForceX, value); } }
            public float yMultiplier { get { return ps.Get(ForceY); } set { ps.Set(ForceY, value); } }
            public float zMultiplier { get { return ps.Get(ForceZ); } set { ps.Set(ForceZ, value); } } }
        public struct SizeOverLifetimeModule { readonly ParticleSystem ps; internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public float sizeMultiplier { get { return ps.Get(SizeOverLife); } set { ps.Set(SizeOverLife, value); } } }
        public struct SizeBySpeedModule { readonly ParticleSystem ps; internal SizeBySpeedModule(ParticleSystem ps) { this.ps = ps; }
            public float sizeMultiplier { get { return ps.Get(SizeBySpeedValue); } set { ps.Set(SizeBySpeedValue, value); } } }
        public struct CollisionModule { readonly ParticleSystem ps; internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public float radiusScale { get { return ps.Get(CollisionRadius); } set { ps.Set(CollisionRadius, value); } } }
        public struct TrailModule { readonly ParticleSystem ps; internal TrailModule(ParticleSystem ps) { this.ps = ps; }
            public float widthOverTrailMultiplier { get { return ps.Get(TrailWidth); } set { ps.Set(TrailWidth, value); } } }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get { return new LimitVelocityOverLifetimeModule(this); } }
        public InheritVelocityModule inheritVelocity { get { return new InheritVelocityModule(this); } }
        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }
        public SizeBySpeedModule sizeBySpeed { get { return new SizeBySpeedModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }
        public TrailModule trails { get { return new TrailModule(this); } }
        public float time { get; set; }

        /// <summary>No particles are emitted.</summary>
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
    }

    /// <summary>
    /// Its bounds are the zero-size box at its position here, since no particles exist; in Unity
    /// they enclose the particles drawn.
    /// </summary>
    public class ParticleSystemRenderer : Renderer { }

    public struct CharacterInfo
    {
        public int index, advance, minX, minY;
        public Vector2 uvBottomLeft, uvTopRight;
    }

    public class Font : Object
    {
        public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];
        public int lineHeight { get; set; }
    }
}
