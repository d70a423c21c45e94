/*
 * Registers a GameObject in MarkerRegistry under a unique name so it can be found by that name,
 * caching its transform and its common UI and sprite components in a Marker. Registration happens
 * on Start and again whenever SetName changes the name, and the marker is removed when the
 * component is destroyed. ActualObject lets the component describe another object than the one it
 * sits on.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.TweenWrap
{
    /// <summary>
    /// With ExecuteInEditMode, Start and OnDestroy also run in the editor, so the registry is
    /// filled in edit mode as well.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class MarkedObject : MonoBehaviour
    {
        public string UniqueName;
        [Tooltip("Report another gameobject to operate on instead of current.")]
        public GameObject ActualObject;

        /// <summary>
        /// One Marker per component, reused on every registration, so its RegId stays the same
        /// across renames.
        /// </summary>
        protected Marker _marker = new Marker();


        protected virtual void Start()
        {
            RegisterMarker();
        }


        public void SetName(string name)
        {
            UniqueName = name;
            // The reused marker keeps its id, which lets the registry drop the entry under the old
            // name.
            RegisterMarker();
        }


        protected void RegisterMarker()
        {
            // With no name nothing is registered, and the cached fields keep their previous
            // values.
            if (string.IsNullOrEmpty(UniqueName)) return;
            
            GameObject o = ActualObject != null ? ActualObject : gameObject;
            _marker.Name = UniqueName;
            _marker.GameObject = o;
            _marker.Transform = o.transform;
            // GetComponent returns null for a missing component, so these fields can be null;
            // GetComponentInParent also checks the object itself.
            _marker.RectTransform = o.GetComponent<RectTransform>();
            _marker.ParentCanvas = o.GetComponentInParent<Canvas>();
            _marker.Image = o.GetComponent<Image>();
            _marker.SpriteRenderer = o.GetComponent<SpriteRenderer>();
            _marker.MarkedObject = this;

            MarkerRegistry.RegisterMarker(_marker);
        }


        protected virtual void OnDestroy()
        {
            // The registry removes only entries that still point at this exact marker.
            MarkerRegistry.ForgetMarker(_marker);
        }

        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnValidate() { }
    }



    [global::System.Serializable]
    public class Marker
    {
        public string Name;

        [ReadOnly]
        public GameObject GameObject;

        [HideInInspector]
        public Transform Transform;
        [HideInInspector]
        public RectTransform RectTransform;
        [HideInInspector]
        public Canvas ParentCanvas;
        [HideInInspector]
        public Image Image;
        [HideInInspector]
        public SpriteRenderer SpriteRenderer;
        [HideInInspector]
        public MarkedObject MarkedObject;

        /// <summary>
        /// Readonly and assigned in the constructor, so a marker's id never changes.
        /// </summary>
        [global::System.NonSerialized]
        public readonly uint RegId;
        /// <summary>
        /// Set by the registry to the key actually used, so an entry can still be removed after
        /// Name is changed.
        /// </summary>
        [global::System.NonSerialized]
        public string RegName;   // a name that was used in registration
        /// <summary>
        /// Orphan markers may be registered without a GameObject.
        /// </summary>
        [global::System.NonSerialized]
        public bool IsOrphan;


        public Marker()
        {
            RegId = MarkerRegistry.CreateId();
        }

        public override string ToString()
        {
            return $"[obj:{(GameObject == null ? "null" : GameObject.name)}, reg:{RegName}]";
        }
    }
}
