/*
 * Base component for one item in a scroll view, holding its index and active state and exposing
 * its RectTransform size and position. Init looks up scroll components starting from the parent
 * and keeps their ScrollToChild. It then runs the SelfInit hook for subclasses, and only after
 * that marks the object initialized. SetActive raises Changed only when the state actually
 * changes, after SelfSetActive has run.
 */
using System;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollableObject : MonoBehaviour
    {
        public event EventHandler<ScrollableObjectEventArgs> Changed;
        protected ScrollToChild ParentScrollToChild;

        [HideInInspector] private RectTransform _rectTransform;

        private int _index;
        private bool _isActive;
        protected bool IsInitialized;

        private void Awake()
        {
            // The RectTransform is cached both here and in Init, since Init can be called before
            // Awake has run, for instance while the object is inactive.
            SetRectTransform();
        }

        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }

        public void Init()
        {
            SetRectTransform();
            var scrollComponents = ScrollComponents.FindComponentsInHierarchy(gameObject.transform.parent);
            ParentScrollToChild = scrollComponents.ScrollToChild;
            SelfInit();
            IsInitialized = true;
        }

        public int GetIndex()
        {
            return _index;
        }

        public void SetIndex(int index)
        {
            _index = index;
        }

        public float GetWidth()
        {
            return _rectTransform.rect.width;
        }

        public float GetHeight()
        {
            return _rectTransform.rect.height;
        }

        /// <summary>
        /// Negated, so an item at local x 830 returns -830.
        /// </summary>
        public Vector3 GetLocalPosition()
        {
            return _rectTransform.localPosition * -1;
        }

        public bool IsActive()
        {
            return _isActive;
        }

        public virtual void SetActive(bool state)
        {
            // Repeated calls with the same state do nothing and raise no event.
            if (_isActive != state)
            {
                _isActive = state;
                SelfSetActive(state);
                OnChanged(new ScrollableObjectEventArgs(ScrollableObjectEventTypeEnum.ActivityStateChanged, state));
            }
        }

        public virtual void HandleScrollFinished()
        {
        }

        protected virtual void SelfInit()
        {
        }

        protected virtual void SelfSetActive(bool state)
        {
        }

        private void SetRectTransform()
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
        }

        private void OnChanged(ScrollableObjectEventArgs e)
        {
            // Copied to a local so a handler removed between the null check and the call can't
            // cause a null invocation.
            var handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// Carries the kind of change and the item's new active state to Changed subscribers.
    /// </summary>
    public class ScrollableObjectEventArgs : EventArgs
    {
        public ScrollableObjectEventArgs(ScrollableObjectEventTypeEnum eventType, bool isActive)
        {
            EventType = eventType;
            IsActive = isActive;
        }

        public ScrollableObjectEventTypeEnum EventType { get; private set; }
        public bool IsActive { get; private set; }
    }
}
