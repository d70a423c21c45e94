/*
 * Forwards Unity lifecycle and UI EventSystem callbacks of a marked object to TutorEventManager,
 * and offers static checks of a marker's state. Every callback goes through SendEvent, which works
 * out the event group from the type and drops the event unless the matching Send flag is on.
 * Dispatch then drops it again unless the tutor is active. VerifyState looks up a marker by name
 * in MarkerRegistry and tests whether it exists, is active, or is visible on screen. The
 * visibility test is IsVisibleByGUI, which projects the RectTransform's corners to screen space
 * through the parent canvas camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.TweenWrap;


namespace Assets.Scripts.Tutor
{
    // Allows to receive Monobehaviour and Unity UI events and translate them for Tutor

    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class TutorMarkedObject : Assets.Scripts.TweenWrap.MarkedObject, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IScrollHandler, IMoveHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>
        /// Each Send flag gates one event group in SendEvent. All default to off, so a component
        /// forwards nothing until a flag is enabled.
        /// </summary>
        [Tooltip("Send Unity UI events to Tutor: OnPointerEnter, OnPointerExit, OnPointerDown, OnPointerUp, OnPointerClick.")]
        public bool SendPointerEvents = false;

        [Tooltip("Send Unity UI events to Tutor: OnInitializePotentialDrag, OnBeginDrag, OnDrag, OnEndDrag.")]
        public bool SendDragEvents = false;

        [Tooltip("Send Unity UI events to Tutor: OnUpdateSelected, OnSelect, OnDeselect.")]
        public bool SendChoiceEvents = false;

        [Tooltip("Send Unity UI events to Tutor: OnScroll, OnMove, OnSubmit, OnCancel.")]
        public bool SendNavigationEvents = false;

        [Tooltip("Send object Monobehaviour events to Tutor: Start, OnEnable, OnDisable, OnDestroy.")]
        public bool SendMonoEvents = false;


        /// <summary>
        /// Auto has no explicit value, so it is 12. VerifyState has no case for Auto or None and
        /// returns false for both.
        /// </summary>
        public enum StateTypes: uint
        {
            None = 0,
            Exists = 1,
            Active = 5,
            Inactive = 6,
            VisibleByGUI = 10,
            FullyVisibleByGUI = 11,
            Auto,
        };


        /// <summary>
        /// Scratch buffer for GetWorldCorners, reused by every call to avoid an allocation per
        /// check.
        /// </summary>
        private static Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// Requires an active GameObject with a RectTransform and a parent canvas. The projected
        /// rect is compared with the full screen size. Partial mode passes on any overlap, while
        /// full mode passes only when all four edges lie inside. Example on 1920x1080: a rect
        /// spanning x 1800 to 2000 overlaps but is not fully visible.
        /// </summary>
        public static bool IsVisibleByGUI(Marker marker, bool checkFullVisibility = false)
        {
            if (marker == null) {
                return false;
            }

            if (marker.GameObject == null || !marker.GameObject.activeInHierarchy) {
                return false;
            }

            if (marker.RectTransform == null) {
                return false;
            }

            if (marker.ParentCanvas == null) {
                return false;
            }

            Rect screenRect = new Rect(0, 0, ScreenResolution.width, ScreenResolution.height);
            Rect rectSS = RectTransformToScreenSpace(marker.RectTransform, marker.ParentCanvas.worldCamera);

            if (checkFullVisibility) {
                if (screenRect.xMin <= rectSS.xMin &&
                    screenRect.yMin <= rectSS.yMin &&
                    screenRect.xMax >= rectSS.xMax &&
                    screenRect.yMax >= rectSS.yMax) {
                    return true;
                }
            } else {
                if (rectSS.Overlaps(screenRect)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// GetWorldCorners fills the corners clockwise from bottom-left, so corners 0 and 2 are
        /// opposite. They are projected to pixels with the canvas camera.
        /// </summary>
        private static Rect RectTransformToScreenSpace(RectTransform rectTrans, Camera cam)
        {
            rectTrans.GetWorldCorners(_corners);
            Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, _corners[0]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, _corners[2]);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }


        #region Tutor Event broadcasting

        private void SendEvent(TutorEventTypes type, BaseEventData eventData)
        {
            // The group is the type with its low 16 bits cleared, so each TutorEventTypes value
            // carries its group in the high bits. A type whose group is not listed below is never
            // sent.
            TutorEventGroups eventGroup = (TutorEventGroups)((uint)type & 0xFFFF0000u);

            switch (eventGroup) {
                case TutorEventGroups.Mono:
                    if (!SendMonoEvents) {
                        return;
                    }
                    break;

                case TutorEventGroups.UIChoice:
                    if (!SendChoiceEvents) {
                        return;
                    }
                    break;

                case TutorEventGroups.UIDrag:
                    if (!SendDragEvents) {
                        return;
                    }
                    break;

                case TutorEventGroups.UINavigation:
                    if (!SendNavigationEvents) {
                        return;
                    }
                    break;

                case TutorEventGroups.UIPointer:
                    if (!SendPointerEvents) {
                        return;
                    }
                    break;

                default:
                    return;
            }

            // _marker comes from the MarkedObject base class.
            TutorEventManager.Dispatch(type, _marker, eventData);
        }
        #endregion

        /// <summary>
        /// Returns false when the name is not registered. Exists also passes for an orphan marker
        /// whose GameObject is gone; the other states need a live GameObject.
        /// </summary>
        public static bool VerifyState(StateTypes markerState, string markerName)
        {
            if (markerState != StateTypes.None) {
                Marker marker = MarkerRegistry.GetMarker(markerName);

                if (marker == null) {
                    return false;
                }

                switch (markerState) {
                    case StateTypes.Exists:
                        if (marker.GameObject != null || marker.IsOrphan) {
                            return true;
                        }
                        break;

                    case StateTypes.Active:
                        if (marker.GameObject != null) {
                            if (marker.GameObject.activeInHierarchy) {
                                return true;
                            }
                        }
                        break;

                    case StateTypes.Inactive:
                        if (marker.GameObject != null) {
                            if (!marker.GameObject.activeInHierarchy) {
                                return true;
                            }
                        }
                        break;

                    case StateTypes.VisibleByGUI:
                        if (marker.GameObject != null) {
                            if (IsVisibleByGUI(marker)) {
                                return true;
                            }
                        }
                        break;

                    case StateTypes.FullyVisibleByGUI:
                        if (marker.GameObject != null) {
                            if (IsVisibleByGUI(marker, true)) {
                                return true;
                            }
                        }
                        break;
                }
            }

            return false;
        }

        #region Monobehaviour events

        /// <summary>
        /// When the tutor is off, the component removes itself and skips base.Start. The disable
        /// and destroy callbacks that follow still run, but Dispatch ignores them while the tutor
        /// is inactive.
        /// </summary>
        protected override void Start()
        {
            if (!Tutor.isTutorActive) {
                Destroy(this);
                return;
            }

            base.Start();
            SendEvent(TutorEventTypes.MonoStart, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SendEvent(TutorEventTypes.MonoDestroy, null);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SendEvent(TutorEventTypes.MonoEnable, null);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SendEvent(TutorEventTypes.MonoDisable, null);
        }
        #endregion

        // Unity UI event interfaces (IEventSystemHandler)

        #region Pointer events

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Pointer callbacks pass their PointerEventData through as the record's BaseEventData,
            // so a step can read details such as the pointer position.
            SendEvent(TutorEventTypes.UIPointerEnter, eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIPointerExit, eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIPointerDown, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIPointerUp, eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIPointerClick, eventData);
        }

        #endregion

        #region Drag events

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Drag callbacks, including OnDrag on every frame of a drag, queue one record per call
            // when drag events are on, so the buffer can grow quickly.
            SendEvent(TutorEventTypes.UIDragInitialize, eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIDragBegin, eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIDrag, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            SendEvent(TutorEventTypes.UIDragEnd, eventData);
        }

        public void OnDrop(PointerEventData eventData)
        {
            // UIDrop's group bits decide whether this event is sent. SendEvent forwards it only if
            // that group is one of the five gated groups.
            SendEvent(TutorEventTypes.UIDrop, eventData);
        }

        #endregion

        #region Choice events

        public void OnUpdateSelected(BaseEventData eventData)
        {
            // Unity calls OnUpdateSelected every frame while the object is selected, so each frame
            // queues a record when choice events are on.
            SendEvent(TutorEventTypes.UIChoiceUpdateSelected, eventData);
        }

        public void OnSelect(BaseEventData eventData)
        {
            SendEvent(TutorEventTypes.UIChoiceSelect, eventData);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            SendEvent(TutorEventTypes.UIChoiceDeselect, eventData);
        }

        #endregion

        #region Axis events

        public void OnScroll(PointerEventData eventData)
        {
            // Scroll is reported as a navigation event, so it follows SendNavigationEvents rather
            // than SendPointerEvents.
            SendEvent(TutorEventTypes.UINavigationScroll, eventData);
        }

        public void OnMove(AxisEventData eventData)
        {
            // AxisEventData is stored as BaseEventData, so a check must cast it back to read the
            // move direction.
            SendEvent(TutorEventTypes.UINavigationMove, eventData);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            SendEvent(TutorEventTypes.UINavigationSubmit, eventData);
        }

        public void OnCancel(BaseEventData eventData)
        {
            SendEvent(TutorEventTypes.UINavigationCancel, eventData);
        }

        #endregion
    }
}
