/*
 * Turns a press on a button into a scroll once the pointer has moved far enough, so buttons inside
 * scroll views don't block swiping. ButtonExtensions runs Init, which caches the scroll components
 * found from this object and hooks pointer-down through an EventTrigger. Pointer-down refreshes
 * that cache if the button has been moved under a new parent. Drag events are held back until the
 * threshold is crossed. Then the button's press is cancelled, and begin, move and end events go to
 * a MultyScrollRectController if one was found, otherwise to the ScrollRect and then its
 * ScrollToChild.
 */
using Assets.Scripts.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Extensions.Buttons
{
    public class ButtonDragHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        private ScrollComponents _scrollComponents;
        private Button _button;
        private ButtonClickAnimator _buttonClickAnimator;
        private ButtonPlaySoundOnClick _buttonPlaySoundOnClick;
        private EventTrigger _eventTrigger;
        private Transform _parent;
        /// <summary>
        /// Set once the pointer has moved past the threshold during the current gesture, and
        /// cleared in OnEndDrag.
        /// </summary>
        private bool _dragStarted;

        /// <summary>
        /// Percent of screen width the pointer must travel from its press point; for a width of
        /// 1000 the threshold is 50.
        /// </summary>
        private const int DistanceForDrag = 5;

        void OnDestroy()
        {
            _buttonClickAnimator = null;
            _buttonPlaySoundOnClick = null;
        }

        public void Init(ButtonClickAnimator buttonClickAnimator, ButtonPlaySoundOnClick buttonPlaySoundOnClick)
        {
            _scrollComponents = ScrollComponents.FindComponentsInHierarchy(gameObject);
            _eventTrigger = gameObject.GetOrAddComponent<EventTrigger>();
            // Remembered so OnPress can tell when the button has been reparented and the cached
            // scroll components are stale.
            _parent = gameObject.transform.parent;

            SetPointerEventListener(EventTriggerType.PointerDown, true);

            _button = gameObject.GetComponent<Button>();
            _buttonClickAnimator = buttonClickAnimator;
            _buttonPlaySoundOnClick = buttonPlaySoundOnClick;
        }

        /// <summary>
        /// Nothing happens here, because begin-drag is forwarded from OnDrag once the threshold is
        /// passed, so small jitters never reach the scroll view.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_dragStarted)
            {
                CheckDragStarted(eventData);

                if (!_dragStarted)
                {
                    return;
                }

                // Cancelling the press on the Button, animator and sound, and marking the event
                // ineligible for click, stops the button firing or looking pressed once the
                // gesture has become a scroll.
                _button.OnPointerUp(eventData);

                if (_buttonClickAnimator != null)
                {
                    _buttonClickAnimator.OnPointerUp();
                }

                if (_buttonPlaySoundOnClick != null)
                {
                    _buttonPlaySoundOnClick.OnPointerUp();
                }

                eventData.eligibleForClick = false;

                // A nested-scroll controller takes precedence and chooses itself which view
                // receives the drag; the ScrollRect branch runs only when none was found.
                if (!ReferenceEquals(_scrollComponents.MultyScrollRectController, null))
                {
                    _scrollComponents.MultyScrollRectController.OnBeginDrag(eventData);
                    return;
                }

                if (ReferenceEquals(_scrollComponents.ScrollRect, null)) return;

                _scrollComponents.ScrollRect.OnBeginDrag(eventData);

                if (ReferenceEquals(_scrollComponents.ScrollToChild, null)) return;

                _scrollComponents.ScrollToChild.OnBeginDrag(eventData);
            }

            // Execution falls through from the first-frame branch, so the frame that crosses the
            // threshold sends both begin-drag and drag.
            if (!ReferenceEquals(_scrollComponents.MultyScrollRectController, null))
            {
                _scrollComponents.MultyScrollRectController.OnDrag(eventData);
                return;
            }

            if (ReferenceEquals(_scrollComponents.ScrollRect, null)) return;

            _scrollComponents.ScrollRect.OnDrag(eventData);

            if (ReferenceEquals(_scrollComponents.ScrollToChild, null)) return;

            _scrollComponents.ScrollToChild.OnDrag(eventData);
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            _dragStarted = false;

            if (!ReferenceEquals(_scrollComponents.MultyScrollRectController, null))
            {
                _scrollComponents.MultyScrollRectController.OnEndDrag(eventData);
                return;
            }

            if (ReferenceEquals(_scrollComponents.ScrollRect, null)) return;

            _scrollComponents.ScrollRect.OnEndDrag(eventData);

            if (ReferenceEquals(_scrollComponents.ScrollToChild, null)) return;

            _scrollComponents.ScrollToChild.OnEndDrag(eventData);
        }

        private void SetPointerEventListener(EventTriggerType eventType, bool pressed)
        {
            // Reuses an existing entry for this event type, so if another component already added
            // a PointerDown entry, the listener is appended to it instead of creating a second
            // entry.
            var entry = _eventTrigger.triggers.Find(t => t.eventID == eventType);
            if (entry == null)
            {
                entry = new EventTrigger.Entry();
                _eventTrigger.triggers.Add(entry);
            }

            entry.eventID = eventType;
            entry.callback.AddListener(delegate(BaseEventData eventData)
            {
                OnPress(pressed);
            });
        }

        private void CheckDragStarted(PointerEventData eventData)
        {
            // Distance is measured from the original press point, not the previous frame, so slow
            // drags still build up toward the threshold.
            float dragDistance = Helper.GetApproximateDistanceBetweenToPoints(eventData.position, eventData.pressPosition);

            if (dragDistance >= ScreenResolution.width / 100 * DistanceForDrag)
            {
                _dragStarted = true;
            }
            else
            {
                _dragStarted = false;
            }
        }

        public void OnPress(bool pressed)
        {
            if (!pressed)
            {
                return;
            }
            
            var currentParent = gameObject.transform.parent;
            // The scroll components are searched again only when the parent has changed; otherwise
            // the set cached in Init stays.
            if (_parent == currentParent) return;
            _scrollComponents = ScrollComponents.FindComponentsInHierarchy(gameObject);
            _parent = currentParent;
        }
    }
}
