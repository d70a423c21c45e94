/*
 * Shows a countdown clock at a logical map position. Play(position, seconds) places it, and each
 * FixedUpdate advances an integer time and steps through the clock sprites in proportion to the
 * elapsed time. When the wait ends, the timer stops at once if the object has no particle system.
 * Otherwise it hides the sprite, plays the particles, and stops once the fade time has also
 * passed. Stop destroys the game object, so each timer instance serves one countdown. The
 * parameterless Play only reports an error.
 */
using UnityEngine;

namespace LorbeRen {

    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public class DeploymentTimer: PlayableBehaviour, IPositionable {

        [Tooltip("Последовательность спрайтов таймера с движущейся стрелкой.")]
        public Sprite[] ClockSprites;
        
        [Tooltip("Время затухания для системы частиц (если она имеется у геймобжекта).")]
        [Range(0f, 3f)]
        public float    ParticlesFadeTime = 1f;
        
        [Tooltip("Дополнительное смещение таймера по высоте.")]
        [Range(0f, 2f)]
        public float    AltitudeOffset    = 0.5f;

        /// <summary>
        /// The setter writes through to the renderers only when the value changes, starting from
        /// short.MaxValue.
        /// </summary>
        private int        _sortingOrder = short.MaxValue;
        private SpriteRenderer _spriteRenderer;
        private ParticleSystem _particleSystem;
        private ParticleSystemRenderer _particleSystemRenderer;

        #region ipos

        public Vector3 logicalPosition {
            get { return _logicalPosition; }
            set {
                _logicalPosition = value;
                // Pinning reparents the timer under the upper or lower island pivot, depending on
                // its logical y.
                AAMap.SetObjectLogicalPosition(this, _logicalPosition, pinToIsland: true);
            }
        }

        float IPositionable.logicalAltitude {
            get { return _logicalPosition.z; }
        }

        float IPositionable.logicalRadius {
            get { return 0; }
        }

        /// <summary>
        /// A liveID of 0 makes AttackTargetData treat the timer as a fixed point rather than a
        /// tracked object.
        /// </summary>
        uint IPositionable.liveID {
            get { return 0; }
        }
        
        public int sortingOrder {
            get { return _sortingOrder; }
            set {
                if (_sortingOrder == value) {
                    return;
                }

                _sortingOrder                 = value;
                _spriteRenderer.sortingOrder  = _sortingOrder;
                if (_particleSystemRenderer != null) {
                    _particleSystemRenderer.sortingOrder = _sortingOrder;
                }
            }
        }

        #endregion //ipos

        public override bool Initialize() {
            if (!base.Initialize()) {
                return false;
            }
            
            if (ClockSprites == null || ClockSprites.Length == 0) {
                return LOG.RaiseError(this, "Clock Sprites not specified.");
            }

            _spriteRenderer = GetComponent<SpriteRenderer>();

            _particleSystem = GetComponent<ParticleSystem>();
            _particleSystemRenderer = GetComponent<ParticleSystemRenderer>();
            // The fade is converted to AATime's integer ticks. It is 0 when the object has no
            // particle system, because that path stops without fading.
            _psFadeTime = _particleSystem == null ? 0 : AATime.ToInt(ParticlesFadeTime);

            // The object stays inactive until Play activates it.
            gameObject.SetActive(false);

            return true;
        }

        public override bool Play() {
            return LOG.RaiseError(this, "Default Play() not supported.");
        }

        public bool Play(Vector3 logicalPosition, float waitTimeInSeconds) {
            
            if (!base.Play()) {
                return false;
            }
            
            _timerEndTime  = AATime.ToInt(waitTimeInSeconds);
            this.logicalPosition = logicalPosition;
            _lastSpriteIdx = 0;
            _spriteRenderer.sprite  = ClockSprites[0];
            _spriteRenderer.enabled = true;

            enabled      = true;
            _isFadingPhase = false;
            gameObject.SetActive(true);
            return true;
        }

        public override bool Stop() {

            if (_spriteRenderer) {
                _spriteRenderer.enabled = false;
            }
            
            if (_particleSystem) {
                _particleSystem.Stop(withChildren: true);
            }
            
            enabled = false;
            gameObject.SetActive(false);
            
            base.Stop();

            // Destruction comes last, after the base class has handled its own stop.
            AATime.SafeDestroy(gameObject);
            
            return true;
        }

        public override bool ResetComponent() {
            if (!base.ResetComponent()) {
                return false;
            }
            gameObject.SetActive(false);
            return true;
        }

        #region private

        private int _timerEndTime;
        private int _psFadeTime;
        private bool _isFadingPhase;
        
        private int    _lastSpriteIdx;
        private Vector3 _logicalPosition;

        private void FixedUpdate() {
            Time += AATime.intDeltaTime;
            
            if (_isFadingPhase) {
                if (Time >= _timerEndTime) {
                    Stop();
                }
            } else if (Time < _timerEndTime) {
                // Example: with 8 sprites, an end of 1000 and Time 380, 0.38 × 8 = 3.04 gives
                // index 3. Because Time is below the end here, the index stays at most 7.
                int spriteIdx = (int)((float)Time / _timerEndTime * ClockSprites.Length);
                if (_lastSpriteIdx != spriteIdx) {
                    _lastSpriteIdx = spriteIdx;
                    _spriteRenderer.sprite = ClockSprites[spriteIdx];
                }
            } else if (_particleSystem == null) {
                Stop();
            } else {
                _spriteRenderer.enabled = false;
                _isFadingPhase   = true;
                // The fade phase ends after the original wait plus the fade time, measured on the
                // same running Time.
                _timerEndTime   += _psFadeTime;
                // Rewinding to 0 before Play makes the particles start from their beginning.
                _particleSystem.time = 0;
                _particleSystem.Play(withChildren: true);
            }
        }

        Transform IPositionable.transform {
            get { return this.transform; }
        }
        
        #endregion
    }
}
