/*
 * Runs up to four timed colour and outline effects on the sprites of an AtlasAnimator.
 * AnimateEffect starts an effect on an internal integer clock, starting playback first if needed.
 * AnimationUpdate advances that clock, fades each effect during its final stretch, and swaps in
 * the colorize-and-outline material while any effect is lit. It merges all effects with a
 * per-channel max into one colour, whose alpha carries the outline strength. When no effect
 * remains, Stop puts the original materials back. Initialize(AtlasAnimator) must run first; the
 * parameterless Initialize only logs an error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen {

    [System.Serializable]
    public class MaterialController: PlayableBase {
        
        public override bool Initialize() {
            return LOG.RaiseError(this, "Default Initialize() not supported.");
        }

        public bool Initialize(AtlasAnimator atlasAnimator) {
            // On a first call the material flag is false, so Stop touches no states. On a
            // re-initialisation it restores the previous animator's sprites before that animator
            // is replaced.
            Stop();
            
            isInitialized = false;
            isError       = false;
            _atlasAnimator = atlasAnimator;
            _ColorizeAndOutlineMaterial = AASettings.instance.ColorizeAndOutlineMaterial;
            _MaterialEffects = AASettings.instance.MaterialEffects;

            isInitialized = true;
            return true;
        }

        #region public

        public bool ResetComponent() {
            if (isPlaying) {
                Stop();
            }
            return true;
        }

        public bool Play() {
            if (!isReady) {
                return LOG.RaiseError(this, "Not ready to Play.");
            }

            // The clock restarts at 0, so effect end times are relative to this playback.
            ClearFXStates();
            _time     = 0;
            isPlaying = true;
            return true;
        }

        public bool Stop() {
            // Resetting the final colour to clear ensures that the next non-clear merged colour
            // counts as a change in ColorizeAndOutline.
            _finalColor = _zeroColor;
            if (_isColorizeAndOutlineMaterial) {
                SetMaterial(false);
            }
            isPlaying = false;
            return true;
        }
        
        private void ClearFXStates() {
            for (int i = 0; i < _numFX; i++) {
                _fxColorize[i] = _zeroColor;
                _fxOutline[i]  = 0;
                _fxEndTime[i]  = 0;
            }
        }

        public void AnimateEffect(MaterialFXTypes fxType, float durationInSeconds = Const.UninitializedFloat) {
            if (!isPlaying) {
                Play();
            }

            int fx    = (int)fxType;
            // Any negative duration selects the configured intDuration. Otherwise the seconds are
            // converted to AATime ticks.
            int dur   = durationInSeconds < 0 ? _MaterialEffects[fx].intDuration : AATime.ToInt(durationInSeconds);

            // Re-triggering an effect replaces its end time and restores its full colour, cutting
            // any fade in progress.
            _fxEndTime[fx]  = _time + dur;
            _fxColorize[fx] = _MaterialEffects[fx].ColorizeSprites;
            _fxOutline[fx]  = _MaterialEffects[fx].OutlineSprites ? 1 : 0;
        }

        public void SetMaterialForState(AAState state) {

            // A state with null AASprites counts as having no sprites.
            for (int v = 0, count = state.AASprites?.Length ?? 0; v < count; v++) {
                if (_isColorizeAndOutlineMaterial) {
                    state.AASprites[v].SetColorizeAndOutlineMaterial(_ColorizeAndOutlineMaterial);
                } else {
                    state.AASprites[v].RestoreMaterialAndColor();
                }
            }

            if (_isColorizeAndOutlineMaterial) {
                ColorizeAndOutlineState(state);
            }
        }

        #endregion //public

        #region private
        
        private AtlasAnimator _atlasAnimator;
        private Material      _ColorizeAndOutlineMaterial;
        private MaterialFXParams[]  _MaterialEffects;
        
        private bool _isColorizeAndOutlineMaterial;
        
        /// <summary>
        /// The effect arrays are indexed by (int)MaterialFXTypes, so every effect type value must
        /// lie in 0..3 and have a matching MaterialEffects entry.
        /// </summary>
        private const int _numFX = 4;

        private UnityEngine.Color[] _fxColorize = new Color[_numFX];
        private float[]             _fxOutline  = new float[_numFX];
        private int[]               _fxEndTime  = new int[_numFX];
        private static readonly Color _zeroColor = Color.clear;
        private Color               _finalColor = Color.clear;
        private int                 _time;

        private void SetMaterial(bool isColorizeAndOutlineNeeded) {
            _isColorizeAndOutlineMaterial = isColorizeAndOutlineNeeded;
            List<AAState> states = _atlasAnimator.AnimationStates;
            for (int i = 0, stateCount = states.Count; i < stateCount; i++) {
                AAState state = states[i];
                for (int v = 0, count = state.AASprites?.Length ?? 0; v < count; v++) {
                    if (_isColorizeAndOutlineMaterial) {
                        state.AASprites[v].SetColorizeAndOutlineMaterial(_ColorizeAndOutlineMaterial);
                    } else {
                        state.AASprites[v].RestoreMaterialAndColor();
                    }
                }
            }
        }
        
        private void ColorizeAndOutlineState(AAState state) {
            // States that are not playing keep their current colour.
            if (!state.isPlaying) {
                return;
            }
            if (state.AASprites == null) {
                return;
            }
            for (int v = 0, count = state.AASprites.Length; v < count; v++) {
                state.AASprites[v].ColorizeAndOutline(_finalColor);
            }
        }

        /// <summary>Функция должна вызываться перед каждой анимацией.</summary>
        private void ColorizeAndOutline() {

            // Example: effect 0 is red (1, 0, 0) with outline 0, and effect 1 is (0.5, 0.5, 0.5)
            // with outline 1. The merge gives (1, 0.5, 0.5) with alpha 1.
            Color accummulateColor = _fxColorize[0];
            accummulateColor.a     = _fxOutline[0];
            
            for (int fx = 1; fx < _numFX; fx++) {
                Color col           = _fxColorize[fx];
                accummulateColor.r  = Mathf.Max(accummulateColor.r, col.r);
                accummulateColor.g  = Mathf.Max(accummulateColor.g, col.g);
                accummulateColor.b  = Mathf.Max(accummulateColor.b, col.b);
                accummulateColor.a  = Mathf.Max(accummulateColor.a, _fxOutline[fx]);
            }

            // An unchanged colour skips the loop over all states and sprites for this tick.
            if (accummulateColor == _finalColor) {
                return;
            }

            _finalColor = accummulateColor;

            List<AAState> states = _atlasAnimator.AnimationStates;
            for (int i = 0, count = states.Count; i < count; i++) {
                AAState state = states[i];
                ColorizeAndOutlineState(state);
            }
        }

        public void AnimationUpdate(int deltaTime) {
            _time += deltaTime;
            bool lightOn = false;

            for (int fx = 0; fx < _numFX; fx++) {
                int timeLeft = _fxEndTime[fx] - _time;
                if (timeLeft > 0) {
                    lightOn = true;
                    // Fading covers the last intTotalFadeTime ticks, repeated in pulses of
                    // intFadeTime. Example: with fade 100, timeLeft 250 and InterFadeIntensity
                    // 0.4, the raw value is 50/100 = 0.5, and since 250 > 100 it becomes 0.6 × 0.5
                    // + 0.4 = 0.7. Only the final pulse falls all the way to 0.
                    if (timeLeft < _MaterialEffects[fx].intTotalFadeTime) {
                        int leftInIteration  = timeLeft % _MaterialEffects[fx].intFadeTime;
                        float fadeInverseMod = leftInIteration / (float)_MaterialEffects[fx].intFadeTime;
                        if (timeLeft > _MaterialEffects[fx].intFadeTime) { // if not the last iteration, impose inter-fade intensity
                            fadeInverseMod = (1 - _MaterialEffects[fx].InterFadeIntensity) * fadeInverseMod + _MaterialEffects[fx].InterFadeIntensity;
                        }
                        // Effects without outlining keep the 0 outline that AnimateEffect set.
                        if (_MaterialEffects[fx].OutlineSprites) {
                            _fxOutline[fx] = fadeInverseMod;
                        }
                        _fxColorize[fx] = _MaterialEffects[fx].ColorizeSprites * fadeInverseMod;
                    }
                } else if (_fxEndTime[fx] != 0) {
                    _fxColorize[fx] = _zeroColor;
                    _fxOutline[fx]  = 0;
                    _fxEndTime[fx]  = 0;
                }
            }
            if (lightOn) {
                // The colorize-and-outline material is put on all states only on the first lit
                // tick, not on every tick.
                if (!_isColorizeAndOutlineMaterial) {
                    SetMaterial(true);
                }
                ColorizeAndOutline();
            } else {
                // When no effect is lit any longer, Stop restores the sprites' materials and ends
                // playback until the next AnimateEffect.
                Stop();
            }
        }
        #endregion
    }
}
