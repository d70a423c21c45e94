/*
 * Shows and hides the HUD by setting the Animator bool "HudIsVisible" on a serialized Animator.
 * Each call reads the parameter first and writes only when it differs from the requested state.
 */
using Assets.Scripts;
using Assets.Scripts.Shared;
using LorbeRen;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Serialization;

namespace Assets.Scripts.UI_new.MenuMain
{
    public class Hud : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        /// <summary>
        /// Must match the bool parameter name in the Animator controller assigned to _animator.
        /// </summary>
        private const string AnimatorHudOpenedKey = "HudIsVisible";
        

        public void ShowHud()
        {
            if (_animator.GetBool(AnimatorHudOpenedKey))
            {
                return;
            }
            
            _animator.SetBool(AnimatorHudOpenedKey, true);
        }
        
        public void HideHud()
        {
            if (!_animator.GetBool(AnimatorHudOpenedKey))
            {
                return;
            }
            
            _animator.SetBool(AnimatorHudOpenedKey, false);
        }
    }
}
