/*
 * Plays UI sounds for a button through EventTrigger listeners added in Init. A coroutine delays
 * the pointer-down clip by half a second, and pointer up or click stops that coroutine. As a
 * result, a quick tap plays only the click clip, while a hold of at least 0.5 seconds plays the
 * down clip. ButtonDragHandler also calls OnPointerUp when a press turns into a drag, which
 * cancels the pending sound.
 */
using System.Collections;
using LorbeRen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI_new.Extensions.Buttons
{
    public class ButtonPlaySoundOnClick : MonoBehaviour
    {
        private AudioClip _pointerDownAudioClip;
        private AudioClip _pointerClickAudioClip;
        private EventTrigger _eventTrigger;

        /// <summary>
        /// The pending delayed pointer-down sound, kept so later events can stop it.
        /// </summary>
        private IEnumerator _pointerDownCoroutine;

        public void Init(GameObject go, AudioClip pointerDownAudioClip, AudioClip pointerUpAudioClip)
        {
            _pointerDownAudioClip = pointerDownAudioClip;
            _pointerClickAudioClip = pointerUpAudioClip;

            _eventTrigger = go.GetComponent<EventTrigger>();
            
            SetPointerEventListener(EventTriggerType.PointerDown, OnPointerDown);
            SetPointerEventListener(EventTriggerType.PointerUp, OnPointerUp);
            SetPointerEventListener(EventTriggerType.PointerClick, OnPointerClick);
        }

        void SetPointerEventListener(EventTriggerType eventType, global::System.Action action)
        {
            // Each call adds a new entry, so calling Init again adds a further set of listeners.
            var entry = new EventTrigger.Entry { eventID = eventType };
            entry.callback.AddListener(delegate { action(); });
            _eventTrigger.triggers.Add(entry);
        }

        public void OnPointerDown()
        {
            // Stopping any earlier pending sound first means rapid repeated presses restart the
            // half-second wait instead of queueing several sounds.
            if (_pointerDownCoroutine != null)
            {
                StopCoroutine(_pointerDownCoroutine);
            }
            
            _pointerDownCoroutine = OnPointerDownActions();
            StartCoroutine(_pointerDownCoroutine);
        }

        public void OnPointerUp()
        {
            if (_pointerDownCoroutine != null)
            {
                StopCoroutine(_pointerDownCoroutine);
            }
        }

        public void OnPointerClick()
        {
            if (_pointerDownCoroutine != null)
            {
                StopCoroutine(_pointerDownCoroutine);
            }

            if (_pointerClickAudioClip != null)
            {
                SoundManager.PlaySound(SoundTypes.UI, _pointerClickAudioClip);
            }
        }

        IEnumerator OnPointerDownActions()
        {
            yield return new WaitForSeconds(0.5f);
            SoundManager.PlaySound(SoundTypes.UI, _pointerDownAudioClip);
        }
    }
}
