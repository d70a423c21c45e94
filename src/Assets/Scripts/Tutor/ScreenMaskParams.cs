/*
 * Serializable inspector settings for one screen-mask change: the target state, whether alpha and
 * transition time are overridden, and their defaults.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Tutor
{
    [Serializable]
    public class ScreenMaskParams
    {
        public ScreenMaskStates MaskState;
        public bool OverrideAlpha;
        public bool OverrideTime;
        
        [Tooltip("Mask transparency for Enabled state.")]
        [Range(0, 1)]
        public float MaskAlpha = 0.5f;
        
        [Tooltip("Transition time from previous state's Mask Alpha value to specified one.")]
        [Range(0, 3)]
        public float TransitionTime = 0.2f;
    }
}
