/*
 * Each LateUpdate sizes and moves the attached sprite so its bounds cover the rect of the marker
 * named by MarkedObject. The sprite is hidden while that marker is missing or inactive.
 * TryFollowRect scales the transform by the ratio of the target size to the current sprite bounds,
 * shifts it by the difference between centers, then restores the original local z. When scale or
 * position actually changes, it marks TutorScreenMask dirty so the mask texture is re-rendered.
 * Holes register with Tutor each time they are enabled.
 */
using UnityEngine;

namespace Assets.Scripts.Tutor
{
    // Aligns the attached sprite to a tweenWrap object's rect.

    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public class TutorMaskHole : MonoBehaviour
    {
        [Tooltip("Name of the marked object that is being followed.")]
        public string MarkedObject;

        public bool ForbidClickThroughHole;

        // Tune		
        public bool AutoSprite;
        public bool Tune;

        /// <summary>
        /// Tune offsets are in tenths and apply only while Tune is set. ScaleTuneX10 of (10,10)
        /// means no change, and (12,10) makes the hole 20% wider. PositionTuneX10 of (5,0) shifts
        /// the hole half a lossy-scale unit to the right.
        /// </summary>
        public Vector2 PositionTuneX10 = new Vector2(0, 0);
        public Vector2 ScaleTuneX10 = new Vector2(10, 10);

        // Shared
        private Transform _transform;
        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Local z is captured at init and restored after each move, so the hole keeps its depth.
        /// </summary>
        private float _localZ;
        private Vector3 _lastLocalPosition;
        private bool _isInitialized;
        public bool isHoleActive { get; private set; }

        public Rect sourceWorldRect { get; private set; }
        public Rect resultingWorldRect { get; private set; }

        public Assets.Scripts.TweenWrap.Marker marker { get; private set; }


        private static Vector3[] _corners = new Vector3[4];


        private void Awake()
        {
            Init(false);
        }

        /// <summary>
        /// force re-reads the transform, renderer and local z even after the first init.
        /// </summary>
        private void Init(bool force = false)
        {
            if (!force && _isInitialized) {
                return;
            }

            _transform = transform;
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _localZ = _transform.localPosition.z;
            _isInitialized = true;
        }

        private void LateUpdate()
        {
            if (string.IsNullOrEmpty(MarkedObject)) {
                return;
            }

            // The marker is looked up by name every frame, so a marker registered later or
            // replaced is picked up without holding a reference.
            marker = TweenWrap.MarkerRegistry.GetMarker(MarkedObject);

            if (marker == null || marker.GameObject == null || !marker.GameObject.activeInHierarchy) {
                isHoleActive = false;
            } else {
                // AutoSprite prefers the marker's UI Image sprite and falls back to its
                // SpriteRenderer sprite.
                if (AutoSprite && _spriteRenderer != null) {
                    if (marker.Image != null) {
                        _spriteRenderer.sprite = marker.Image.sprite;
                    } else if (marker.SpriteRenderer != null) {
                        _spriteRenderer.sprite = marker.SpriteRenderer.sprite;
                    }
                }

                isHoleActive = TryFollowRect();
            }

            if (_spriteRenderer != null) {
                _spriteRenderer.enabled = isHoleActive;
            }
        }

        /// <summary>
        /// Scale is multiplied by the ratio rather than set, so it settles. A 100-unit target over
        /// a 50-unit hole doubles the scale, and on the next call the ratio is 1 and the change is
        /// skipped. With Tune the same happens, with the tuned size as the target.
        /// </summary>
        private bool TryFollowRect()
        {
            if (marker.RectTransform == null || _spriteRenderer == null) {
                return false;
            }

            marker.RectTransform.GetWorldCorners(_corners);
            sourceWorldRect = Rect.MinMaxRect(_corners[0].x, _corners[0].y, _corners[2].x, _corners[2].y );

            if (sourceWorldRect.size.x == 0 || sourceWorldRect.size.y == 0) {
                return false;
            }

            Bounds holeBounds = _spriteRenderer.bounds;

            if (holeBounds.size.x == 0 || holeBounds.size.y == 0) {
                return false;
            }

            // apply scaling to the transform
            Vector2 scaleRatio = new Vector2(sourceWorldRect.size.x/holeBounds.size.x, sourceWorldRect.size.y/holeBounds.size.y);

            if (Tune) {
                scaleRatio.x *= ScaleTuneX10.x/10f;
                scaleRatio.y *= ScaleTuneX10.y/10f;
            }

            bool changed = false;

            // Changes under a squared difference of 1e-5 are ignored, so float jitter does not
            // trigger a mask render every frame.
            if ((scaleRatio - Vector2.one).sqrMagnitude > 1e-5f) {
                Vector3 scale = _transform.localScale;
                scale.x *= scaleRatio.x;
                scale.y *= scaleRatio.y;
                _transform.localScale = scale;
                changed = true;
            }

            // move hole transform
            Vector3 shift3 = (Vector3)sourceWorldRect.center - holeBounds.center;
            // Only x and y move; depth is handled by restoring local z below.
            shift3.z = 0;

            if (Tune) {
                Vector3 lossyScale = _transform.lossyScale;
                shift3.x += PositionTuneX10.x/10f*lossyScale.x;
                shift3.y += PositionTuneX10.y/10f*lossyScale.y;
            }

            // The shift uses the center read before rescaling. Any offset this leaves is measured
            // and removed on the next call.
            _transform.position += shift3;

            Vector3 localPos = _transform.localPosition;
            localPos.z = _localZ;       // preserve localPos.z
            _transform.localPosition = localPos;

            // Only x and y are compared with the last recorded position.
            if(((Vector2)_lastLocalPosition - (Vector2)localPos).sqrMagnitude > 1e-5f) {
                _lastLocalPosition = localPos;
                changed = true;
            }

            // calculate final rect
            Bounds finalHoleBounds = _spriteRenderer.bounds;
            // Read from the bounds after scaling and moving, so it reflects where the hole ends
            // up.
            resultingWorldRect = new Rect(finalHoleBounds.min.x, finalHoleBounds.min.y, finalHoleBounds.size.x, finalHoleBounds.size.y);

            if (changed) {
                TutorScreenMask.SetDirty();
            }

            return true;
        }

        private void OnEnable()
        {
            // Parks the hole far off screen until the next LateUpdate positions it. This relies on
            // Awake having set _transform, which Unity runs before OnEnable.
            Vector3 outOfScreen = new Vector3(10000, 10000, 0);
            _transform.position = outOfScreen;
            _lastLocalPosition = outOfScreen;
            
            Tutor.RegisterMaskHole(this);
            
            isHoleActive = false;

            // next step will update positioning, no render mask at this point
        }

        private void OnDisable()
        {
            // Re-render so the mask no longer shows this hole.
            TutorScreenMask.SetDirty();
            isHoleActive = false;
        }
    }
}
