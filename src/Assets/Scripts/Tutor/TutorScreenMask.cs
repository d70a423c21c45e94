/*
 * Prefab-created singleton that renders its camera's view of its own layer into a downscaled
 * RenderTexture. That texture is assigned to MaskMaterial as _RenderTex for the tutor's
 * screen-mask image. Initialization picks a texture format, configures the camera, creates the
 * texture and renders once. After that the camera stays disabled and renders only on demand: holes
 * call SetDirty, and the next LateUpdate renders and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.Tutor
{
    // Creates actual Mask Texture.

    [ExecuteInEditMode]
    public class TutorScreenMask : AbstractPrefabSingleton<TutorScreenMask>
    {
        [Tooltip("Current mask texture size.")]
        [ReadOnly]
        public Vector2 MaskSize;

        /// <summary>
        /// Texture size is the screen size integer-divided by this value, so 1920x1080 at 4 gives
        /// 480x270.
        /// </summary>
        [Tooltip("Screen size downscale factor used for creating mask texture.")]
        [Range(1, 10)]
        public int MaskDownscale = 4;

        [Tooltip("Material that will be used in Tutor's \"Image\" component to show screen mask.")]
        public Material MaskMaterial;


        [Header("Default settings for Tutor Steps:")]
        [Tooltip("Default mask transparency.")]
        [Range(0, 1)]
        public float MaskAlpha = 0.50f;

        [Tooltip("Default duration of Alpha transition between different Mask Alpha values.")]
        [Range(0, 3)]
        public float TransitionTime = 0.20f;


        private RenderTexture _texture;
        private RenderTextureFormat _textureFormat;

        /// <summary>
        /// Static so that SetDirty and RenderMask work without an instance reference.
        /// </summary>
        private static Camera _maskCamera;
        private static bool _isDirty;


        private static void StaticConfig()
        {
            AbstractPrefabSingleton<TutorScreenMask>._staticConfig_prefabPath = "Assets/Resources/Prefabs/Tutor/TutorScreenMask.prefab";
            AbstractPrefabSingleton<TutorScreenMask>._staticConfig_logClassName = "TutorScreenMask";
        }

        override protected void InstanceConfig()
        {
            StaticConfig();
        }

        public static TutorScreenMask instance { get { return _instance != null ? (TutorScreenMask)_instance : null; } }

        /// <summary>
        /// Returns the existing instance's availability, or sets the prefab path and creates the
        /// singleton.
        /// </summary>
        public static bool Initialize()
        {
            if (_instance != null) {
                return isAvailable;
            }

            StaticConfig();
            return CreateSingleton();
        }


        public static void SetDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Enabling the camera only around Render produces a single frame into the target texture
        /// and keeps it from rendering every frame. force skips the isAvailable check;
        /// OnInstanceInit uses it for the first render.
        /// </summary>
        public static bool RenderMask(bool force = false)
        {
            if (!force && !isAvailable) {
                return Error("RenderMask not available.");
            }

            if (_maskCamera == null) {
                return Error("RenderMask: No camera.");
            }

            _maskCamera.enabled = true;
            _maskCamera.Render();
            _maskCamera.enabled = false;

            return true;
        }

        protected override bool OnInstanceInit()
        {
            ChooseTextureFormat();

            // Order matters: CreateTexture needs the camera set up by PrepareCamera and the format
            // chosen just before.
            if (!PrepareCamera() || !CreateTexture(false)) {
                DisableInstance();
                return false;
            }

            RenderMask(true);

            return true;
        }

        /// <summary>
        /// Prefers the single-channel R8 format, then 16-bit RGB565 or ARGB1555, and otherwise the
        /// platform default.
        /// </summary>
        private void ChooseTextureFormat()
        {
            RenderTextureFormat requestFormat = RenderTextureFormat.Default;

            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8)) {
                requestFormat = RenderTextureFormat.R8;
            } else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565)) {
                requestFormat = RenderTextureFormat.RGB565;
            } else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB1555)) {
                requestFormat = RenderTextureFormat.ARGB1555;
            }

            _textureFormat = requestFormat;
        }

        private bool PrepareCamera()
        {
            if (_maskCamera == null) {
                _maskCamera = GetComponent<Camera>();
            }

            if (_maskCamera == null) {
                return Error("No camera.");
            }

            // The camera sees only this object's layer, so all mask content must be on that layer.
            _maskCamera.cullingMask = 1 << gameObject.layer;
            _maskCamera.enabled = false;

            return true;
        }

        private bool CreateTexture(bool updateMask = true)
        {
            if (MaskMaterial == null) {
                return Error("Material not specified.");
            }

            if (_maskCamera == null) {
                return Error("Camera not present.");
            }

            int requiredWidth = ScreenResolution.width;
            int requiredHeight = ScreenResolution.height;

            int textureWidth = requiredWidth / MaskDownscale;
            int textureHeight = requiredHeight / MaskDownscale;

            // A live texture of the required size is kept. In any other case, such as a changed
            // screen size or a lost texture, a new one is built.
            if (_texture != null && _texture.IsCreated() && _texture.width == textureWidth && _texture.height == textureHeight) {
                // nothing to do
            } else {
                _texture = new RenderTexture(textureWidth, textureHeight, 0, _textureFormat);

                if (_texture != null && !_texture.IsCreated()) {
                    _texture.Create();
                }

                if (_texture == null || !_texture.IsCreated()) {
                    return Error("Can't create texture.");
                }

                _maskCamera.targetTexture = _texture;
                _maskCamera.rect = new Rect(0f, 0f, 1f, 1f);

                // No need to keep texture reference in material, Unity does this for us.
                MaskMaterial.SetTexture("_RenderTex", _texture);

                // Reading the texture back checks that the assignment took effect.
                if (!MaskMaterial.GetTexture("_RenderTex")) {
                    return Error("Can't assign texture.");
                }

                if (updateMask) {
                    RenderMask();
                }
            }

            return true;
        }

        private void LateUpdate()
        {
            // The instance disables itself whenever it becomes unavailable.
            if (!isAvailable) {
                DisableInstance();
                return;
            }

            if (_isDirty) {
                RenderMask();
                // The flag is cleared even if rendering reported an error, so a failed render is
                // not retried until another SetDirty.
                _isDirty = false;
            }
        }
    }
}
