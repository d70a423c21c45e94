/*
 * Plays short squash-and-stretch scale effects on one transform, driven by integer time ticks from
 * an IAnimationUpdater. Initialize stores the transform and, unless caching is disabled, its
 * starting localScale. Play picks an effect, resets the elapsed time, subscribes AnimationUpdate
 * and applies the first frame at once. Each AnimationUpdate takes the cached scale (or the live
 * one when caching is off), multiplies in the effect's current factor and writes the result back.
 * Once an effect's duration has passed, it stops itself and writes the base scale. ResetComponent
 * stops and restores the cached scale.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class ScaleController : PlayableBase
    {
        /// <summary>
        /// Elapsed integer time since Play, compared with each effect's DURATION.
        /// </summary>
        private int _time;
        private Transform _transform;
        private ScaleFXTypes _fxType;
        /// <summary>
        /// When true, no starting scale is kept and each frame starts from the transform's current
        /// localScale.
        /// </summary>
        private bool _isCacheDisabled;
        private int _customFxIndex;
        private IAnimationUpdater _animationUpdater;
        private Vector3 _initialScale;
        private float _scaleEffectStrength;
        private Vector3 _calculatedScale;

        /// <summary>
        /// Strength per ScaleFXGroups value, indexed by the enum's numeric value.
        /// </summary>
        private static float[] _scaleFxStrengths = new[] { 0f, 0.5f, 1f, 0f };



        public ScaleController() : base() { }



        /// <summary>
        /// Values outside the table return 0 instead of throwing.
        /// </summary>
        public float GetScaleFxStrength(ScaleFXGroups group)
        {
            int groupNumber = (int)group;

            if (groupNumber < 0
                || groupNumber >= _scaleFxStrengths.Length)
            {
                return 0;
            }

            return _scaleFxStrengths[groupNumber];
        }



        public override bool Initialize() => LOG.RaiseError(this, "Default Initialize() not supported.");



        public bool Initialize(ILoggable caller, IAnimationUpdater animationUpdater, Transform transform, bool disableCache = false)
        {
            // base.Initialize runs first; isInitialized is then cleared so the failing checks
            // below leave the controller uninitialized.
            base.Initialize();

            isInitialized = false;

            if (caller == null)
            {
                return LOG.RaiseError(this, $"Caller not specified.");
            }

            if (transform == null)
            {
                return LOG.RaiseError(this, $"Transform not specified by {caller.logObjectName}");
            }

            // A null updater is accepted; Play then applies only the first frame and receives no
            // ticks.
            _animationUpdater = animationUpdater;

            _transform = transform;
            _isCacheDisabled = disableCache;
            if (!_isCacheDisabled)
            {
                // The scale at this moment is the rest scale that every effect multiplies and
                // ResetComponent restores.
                _initialScale = transform.localScale;
            }

            isInitialized = true;

            return true;
        }



        /// <summary>
        /// Восстановление трансформа, если используется кэширование.
        /// </summary>
        public bool ResetComponent()
        {
            Stop();

            if (isInitialized 
                && !_isCacheDisabled 
                && _transform != null)
            {
                _transform.localScale = _initialScale;
            }

            return true;
        }



        /// <summary>
        /// Configure parameters.
        /// </summary>
        public bool Play(ScaleFXTypes fxType, int customFxIndex = Const.UninitializedInt, float scaleStrength = 1)
        {
            if (!isReady) return LOG.RaiseError(this, "Not ready to Play().");

            // Subscribes only when not already playing, so Play during a running effect restarts
            // it from time 0 without a second subscription.
            if (!isPlaying && _animationUpdater != null)
            {
                _animationUpdater.AnimationUpdate_subscription += AnimationUpdate;
            }

            if (fxType == ScaleFXTypes.Custom) return LOG.RaiseError(this, $"Custom scale FX not implemented.");

            _fxType = fxType;
            _customFxIndex = customFxIndex;
            _scaleEffectStrength = scaleStrength;
            _time = 0;
            isPlaying = true;

            // Applies frame zero at once, so the first visible scale does not wait for the next
            // tick.
            AnimationUpdate(0);

            return true;
        }



        public bool Stop()
        {
            if (!isPlaying) return true;

            if (_animationUpdater != null)
            {
                _animationUpdater.AnimationUpdate_subscription -= AnimationUpdate;
            }

            isPlaying = false;

            return true;
        }



        public void AnimationUpdate(int deltaTime)
        {
            if (isError) { Stop(); }
            // A destroyed or missing transform ends the effect.
            if (_transform == null) { Stop(); return; }

            // With caching on, each frame starts from the rest scale, so factors from earlier
            // frames are not multiplied in again.
            _calculatedScale = (_isCacheDisabled) ? _transform.localScale : _initialScale;

            _time += deltaTime;

            switch (_fxType)
            {
                case ScaleFXTypes.Damage:
                    {
                        // A vertical squash that fades linearly. At time 75 with strength 1, koef
                        // is 0.5 and y is multiplied by 1 - 0.075 = 0.925; at time 0 it is 0.85.
                        const int DURATION = 150;
                        const float SCALE_EFFECT_Y = -0.15f;
                        float scaleEndEffectY;
                        if (_time < DURATION)
                        {
                            float koef = (float)(DURATION - _time) / DURATION;
                            scaleEndEffectY = SCALE_EFFECT_Y * _scaleEffectStrength * koef;
                        }
                        else
                        {
                            // Past the duration the effect stops and the factor becomes neutral,
                            // so the final write leaves the base scale.
                            Stop();
                            scaleEndEffectY = 0;
                        }
                        _calculatedScale.y *= 1 + scaleEndEffectY;
                        break;
                    }
                
                case ScaleFXTypes.Landing:
                    {
                        const int DURATION = 250;
                        const float SCALE_EFFECT_X = 0.2f;
                        const float SCALE_EFFECT_Y = -0.2f;
                        float scaleEndEffectX;
                        float ScaleEndEffectY;
                        if (_time < DURATION)
                        {
                            float koef = (float)(DURATION - _time) / DURATION;
                            // Sin(π·koef) is 0 at both ends and peaks at koef 0.5. So at time 125
                            // with strength 1, x grows by 20% and y shrinks by 20%.
                            float easedValue = Mathf.Sin(Mathf.PI * koef);
                            scaleEndEffectX = SCALE_EFFECT_X * _scaleEffectStrength * easedValue;
                            ScaleEndEffectY = SCALE_EFFECT_Y * _scaleEffectStrength * easedValue;
                        }
                        else
                        {
                            Stop();
                            scaleEndEffectX = 0;
                            ScaleEndEffectY = 0;
                        }
                        _calculatedScale.x *= 1 + scaleEndEffectX;
                        _calculatedScale.y *= 1 + ScaleEndEffectY;
                        break;
                    }
                
                case ScaleFXTypes.Produced:
                    {
                        const int DURATION = 500;
                        const float SCALE_EFFECT = 1.25f;
                        float ScaleEndEffect;
                        if (_time < DURATION)
                        {
                            // DOTween's OutBack ease runs from 0 at time 0 to 1 at DURATION, with
                            // SCALE_EFFECT as the overshoot. The object grows in from zero size,
                            // passes full size and settles back.
                            ScaleEndEffect = EaseManager.Evaluate(Ease.OutBack, null, _time, DURATION, SCALE_EFFECT, 0);
                        }
                        else
                        {
                            Stop();
                            // A factor of 1 leaves the base scale.
                            ScaleEndEffect = 1;
                        }
                        _calculatedScale.x *= ScaleEndEffect;
                        _calculatedScale.y *= ScaleEndEffect;
                        break;
                    }
                
                case ScaleFXTypes.Factory:
                    {
                        const int DURATION = 300;
                        const float SCALE_EFFECT = 0.1f;
                        float scaleEndEffectX;
                        float ScaleEndEffectY;
                        if (_time < DURATION)
                        {
                            float koef = (float)(DURATION - _time) / DURATION;
                            // The same bell curve as Landing but uniform: at time 150 with
                            // strength 1, both x and y are multiplied by 1.1.
                            float easedValue = Mathf.Sin(Mathf.PI * koef);
                            scaleEndEffectX = SCALE_EFFECT * _scaleEffectStrength * easedValue;
                            ScaleEndEffectY = scaleEndEffectX;
                        }
                        else
                        {
                            Stop();
                            scaleEndEffectX = 0;
                            ScaleEndEffectY = 0;
                        }
                        _calculatedScale.x *= 1 + scaleEndEffectX;
                        _calculatedScale.y *= 1 + ScaleEndEffectY;
                        break;
                    }
                
                case ScaleFXTypes.Custom:
                    {
                        // Custom changes nothing; Play refuses this type before it is stored.
                        break;
                    }
            }

            _transform.localScale = _calculatedScale;
        }
    }
}
