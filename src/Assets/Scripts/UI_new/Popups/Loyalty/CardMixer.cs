/*
 * Plays a card-mixing animation on demand and reports two points of it through callbacks. The
 * animator stays disabled from Awake until MixCards sets the Mix trigger.
 * OnCardsArePlacedInTheCenter runs the intermediate callback once. OnMixed disables the animator
 * again and runs the completion callback once.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.Loyalty
{
    public class CardMixer : MonoBehaviour
    {
        private Action _completeCallBack;
        private Action _intermediateCallBack;
        private Animator _animator;
        private const string AnimatorKeyMix = "Mix";

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _animator.enabled = false;
        }

        /// <summary>
        /// Replaces any pending callbacks, enables the animator and fires the Mix trigger.
        /// </summary>
        public void MixCards(Action intermediateCallBack, Action completeCallback = null)
        {
            _intermediateCallBack = intermediateCallBack;
            _completeCallBack = completeCallback;
            _animator.enabled = true;
            _animator.SetTrigger(AnimatorKeyMix);
        }

        private void OnCardsArePlacedInTheCenter()
        {
            if (_intermediateCallBack != null)
            {
                _intermediateCallBack();
                _intermediateCallBack = null;
            }
        }

        private void OnMixed()
        {
            _animator.enabled = false;

            if (_completeCallBack != null)
            {
                // The field is cleared before the callback runs, so a MixCards call made from
                // inside it keeps its new callback.
                var completeCallBack = _completeCallBack;
                _completeCallBack = null;
                completeCallBack();
            }
        }
    }
}
