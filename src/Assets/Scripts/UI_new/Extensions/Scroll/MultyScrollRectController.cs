/*
 * Sends drags on a nested scroll view either to itself or to the enclosing scroll view, depending
 * on which axis the gesture starts along. ScrollRectExtensions adds it and initialises it with
 * this view's and the parent's scroll components, and ButtonDragHandler forwards drags here when
 * it finds it. OnBeginDrag makes the choice and holds it in a flag for the whole gesture, so
 * OnDrag and OnEndDrag go to the same ScrollRect and ScrollToChild pair. A tutorial check can
 * block all three callbacks.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor;
using Assets.Scripts.TweenWrap;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    public class MultyScrollRectController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        private ScrollComponents _thisScrollComponents;
        private ScrollComponents _otherScrollComponents;
        /// <summary>
        /// True from a begin-drag that chose the parent view until the matching end-drag; it
        /// decides where each move goes.
        /// </summary>
        private bool _scrollOtherRect;
        private ScrollTypeEnum _otherScrollType;
        /// <summary>
        /// Stays null when no MarkedObject is attached, and is passed to the tutorial check in
        /// every drag callback.
        /// </summary>
        private string _markedObjectName;

        public void Init(ScrollComponents thisScrollComponents, ScrollComponents otherScrollComponents)
        {
            _thisScrollComponents = thisScrollComponents;
            _otherScrollComponents = otherScrollComponents;
            // The parent is assumed to scroll along the other axis, so a vertical inner view makes
            // the parent horizontal.
            _otherScrollType = _thisScrollComponents.ScrollRect.vertical ? ScrollTypeEnum.Horizontally : ScrollTypeEnum.Vertically;

            var markedObject = GetComponent<MarkedObject>();
            if (markedObject != null)
            {
                _markedObjectName = markedObject.UniqueName;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // While the tutorial blocks scrolling on this marked object, no drag callback passes
            // the drag on; OnEndDrag only resets a drag that went to the parent view.
            if (TutorScrollViewToggle.IsScrollForbidden(_markedObjectName))
                return;
            
            // Both distances are measured from the press point, so the decision uses the whole
            // movement so far, not the last step.
            float distanceX = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
            float distanceY = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);

            // For example, an inner vertical view with a move of 40 in x and 10 in y hands the
            // gesture to the parent, while equal distances keep it on this view.
            switch (_otherScrollType)
            {
                case ScrollTypeEnum.Horizontally:
                    if (distanceX > distanceY)
                    {
                        _scrollOtherRect = true;
                    }
                    break;
                case ScrollTypeEnum.Vertically:
                    if (distanceY > distanceX)
                    {
                        _scrollOtherRect = true;
                    }
                    break;
            }

            if (_scrollOtherRect)
            {
                // This view's ScrollToChild drag is disabled while the parent scrolls and is
                // enabled again when the gesture ends.
                _thisScrollComponents.ScrollToChild.DisableDrag();
                _otherScrollComponents.ScrollRect.OnBeginDrag(eventData);
                _otherScrollComponents.ScrollToChild.OnBeginDrag(eventData);
            }
            else
            {
                _thisScrollComponents.ScrollRect.OnBeginDrag(eventData);
                _thisScrollComponents.ScrollToChild.OnBeginDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (TutorScrollViewToggle.IsScrollForbidden(_markedObjectName))
            {
                if (_scrollOtherRect)
                {
                    _scrollOtherRect = false;
                    _thisScrollComponents.ScrollToChild.EnableDrag();
                }
                return;
            }
            
            if (_scrollOtherRect)
            {
                // The flag is cleared here so the next gesture decides its direction again. If the
                // tutorial blocks the end callback, the flag is still cleared above.
                _scrollOtherRect = false;
                _thisScrollComponents.ScrollToChild.EnableDrag();
                _otherScrollComponents.ScrollRect.OnEndDrag(eventData);
                _otherScrollComponents.ScrollToChild.OnEndDrag(eventData);
            }
            else
            {
                _thisScrollComponents.ScrollRect.OnEndDrag(eventData);
                _thisScrollComponents.ScrollToChild.OnEndDrag(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (TutorScrollViewToggle.IsScrollForbidden(_markedObjectName))
                return;
            
            if (_scrollOtherRect)
            {
                _otherScrollComponents.ScrollRect.OnDrag(eventData);
                _otherScrollComponents.ScrollToChild.OnDrag(eventData);
            }
            else
            {
                _thisScrollComponents.ScrollRect.OnDrag(eventData);
                _thisScrollComponents.ScrollToChild.OnDrag(eventData);
            }
        }
    }
}
