/*
 * Gives a button a press-and-release scale animation using DOTween. Init caches this object's
 * transform and hooks OnPointerDown and OnPointerUp into the EventTrigger of the given object. A
 * press shrinks the button to 0.9 of its size; a release grows it back and then adds a short
 * punch. OnClick plays the same shrink and punch in a single call.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI_new.Extensions.Buttons
{
    public class ButtonClickAnimator : MonoBehaviour
    {
        /// <summary>
        /// Length of the return to full size, also used as the delay before the punch starts.
        /// </summary>
        private static readonly float afterScaleDelay = 0.1f;

        private static readonly float scale = 0.9f;
        /// <summary>
        /// The punch scales by up to 0.1 on each axis around the current scale.
        /// </summary>
        private readonly static Vector3 punchScale = Vector3.one * 0.1f;
        
        private EventTrigger _eventTrigger;

        private const string DefaultPressAnimationKey = "Pressed";
        private const string DefaultClickAnimationKey = "Clicked";

        private const string DefaultControllerPath = "Animations/UI new/ButtonClickDefaultController";
        private IEnumerator _pointerDownCoroutine;
        private static RuntimeAnimatorController controller;
        private Transform _transform;

        public void Init(GameObject go)
        {
            _transform = transform;
            
            _eventTrigger = go.GetComponent<EventTrigger>();

            SetPointerEventListener(EventTriggerType.PointerDown, OnPointerDown);
            SetPointerEventListener(EventTriggerType.PointerUp, OnPointerUp);
        }

        private void SetPointerEventListener(EventTriggerType eventType, global::System.Action action)
        {
            // Reuses the trigger's existing entry for this event type when there is one, so
            // listeners already on it keep running alongside this one.
            var entry = _eventTrigger.triggers.Find(t => t.eventID == eventType);
            if (entry == null)
            {
                entry = new EventTrigger.Entry();
                _eventTrigger.triggers.Add(entry);
            }
            entry.eventID = eventType;
            entry.callback.AddListener((eventData) => { action(); });
        }

        public void OnPointerDown()
        {
            // Snaps to full size first, so each press starts its shrink from 1.
            _transform.localScale = Vector3.one;
            _transform.DOScale(scale, 0.2f);
        }

        public void OnPointerUp()
        {
            transform.DOScale(1f, afterScaleDelay);
            // The punch waits out the 0.1 s return to full size before starting.
            transform.DOPunchScale(punchScale, 0.34f, 6, 0.1f).SetDelay(afterScaleDelay);
        }

        public void OnClick()
        {
            // Jumps straight to the pressed size, since a plain click has no separate press phase.
            transform.localScale = new Vector3(scale, scale, scale);
            transform.DOScale(1, afterScaleDelay);
            transform.DOPunchScale(punchScale, 0.3f, 6, 0.1f).SetDelay(afterScaleDelay);
        }

        private IEnumerator OnPointerDownActions()
        {
            yield return new WaitForSeconds(0.5f);
        }

        private void Released()
        {
        }
    }
}
