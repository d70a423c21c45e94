using System;
using System.Collections;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus
{
    /// <summary>
    /// Base for scrollable menu pages; it toggles its own and child canvases rather than the
    /// GameObject.
    /// </summary>
    public abstract class MenuChild : ScrollableObject
    {
        [HideInInspector]
        private Canvas _canvas;
        [HideInInspector]
        private GraphicRaycaster _raycaster;

        private Canvas[] childrenCanvases;
        private Coroutine currVisibilityCoro;

        [SerializeField] private RectTransform _contentRectTransform;
        [SerializeField] private bool _needToBlackOutResources = false;

        public Canvas canvasAttached
        {
            get
            {
                if (_canvas != null) return _canvas;
                // Child canvases are cached on first access, so canvases added later need
                // UpdateChildCanvases.
                childrenCanvases = transform.GetComponentsInChildren<Canvas>();
                return _canvas = gameObject.GetOrAddComponent<Canvas>();
            }
        }

        public void UpdateChildCanvases()
        {
            childrenCanvases = transform.GetComponentsInChildren<Canvas>();
        }

        public virtual void SetVisibility(bool visibility)
        {
            if (currVisibilityCoro != null) StopCoroutine(currVisibilityCoro);
            // Hiding is delayed by 0.4 s and showing is immediate; a new call cancels the pending
            // change so only the latest visibility applies.
            currVisibilityCoro = this.ExecuteWithDelay(!visibility ? 0.4f : 0f, () =>
            {
                this.canvasAttached.enabled = visibility;
                // childrenCanvases is filled only through canvasAttached or UpdateChildCanvases;
                // canvasAttached is read on the line above, so the array is filled before the
                // loop.
                for (int i = 0; i < childrenCanvases.Length; i++)
                {
                    childrenCanvases[i].enabled = visibility;
                }
                currVisibilityCoro = null;
            });            
        }

        /// <summary>
        /// Runs the action after the delay on this object's coroutines; with no delay it runs at
        /// once, inside this call.
        /// </summary>
        private Coroutine ExecuteWithDelay(float delay, Action action)
        {
            return StartCoroutine(ExecuteWithDelayCoro(delay, action));
        }

        private IEnumerator ExecuteWithDelayCoro(float delay, Action action)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            action();
        }

        public GraphicRaycaster raycaster
        {
            get
            {
                if (_raycaster != null) return _raycaster;
                _raycaster = gameObject.GetOrAddComponent<GraphicRaycaster>();
                return _raycaster;
            }
        }

        public override void SetActive(bool state)
        {
            // Repeated calls with the same state are ignored, so Activate and Deactivate fire only
            // on real changes.
            if (state == IsActive())
                return;
            
            base.SetActive(state);

            if (!IsActive())
                Deactivate();
            else
                Activate();
        }

        public override void HandleScrollFinished()
        {
            // Pages reset only after scrolling away has finished, so the reset is not visible
            // while the page moves out.
            if(!IsActive())
                ResetState();
        }

        public bool NeedToBlackOutResources => _needToBlackOutResources;

        public RectTransform ContentRectTransform => _contentRectTransform;


        /// <summary>
        /// Used to dispatch pointer events, bubbling from ScrollableObject,
        /// This hack is needed because ScrollableObject only bubbles Execute<T> events if hasn't any implementation of this interface in its scope.
        /// </summary>
        public void OnPointerDown(PointerEventData e)
        {
            OnPointerDownActions(e);
        }

        /// <summary>
        /// Used to dispatch pointer events, bubbling from ScrollableObject,
        /// This hack is needed because ScrollableObject only bubbles Execute<T> events if hasn't any implementation of this interface in its scope.
        /// </summary>
        public void OnPointerClick(PointerEventData e)
        {
            OnPointerClickActions(e);
        }

        protected virtual void OnPointerDownActions(PointerEventData e) {}
        protected virtual void OnPointerClickActions(PointerEventData e) {}

        protected virtual void Activate() { }
        protected virtual void Deactivate()
        {
            
        }

        protected virtual void ResetState() { }
    }
}
