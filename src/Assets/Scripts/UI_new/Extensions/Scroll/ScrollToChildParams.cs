/*
 * Holds the settings that ScrollToChild.Init reads: the scroll rect and its transform, the wrapped
 * child list, which part of a child to line up, the force scroll threshold and the two swipe
 * clips. Every field except ScrollToChildObjectIsAvailable is readonly, so only snapping to
 * children can be switched on or off after construction.
 */
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    public class ScrollToChildParams
    {
        public readonly ScrollRect ScrollRect;
        public readonly RectTransform ScrollRectTransform;
        public readonly ScrollableList ScrollableList;
        /// <summary>
        /// While false, ScrollToChild ignores requests to scroll to a child and leaves the content
        /// where a drag ends.
        /// </summary>
        public bool ScrollToChildObjectIsAvailable;
        public readonly ScrollChildTargetPartTypeEnum ChildTargetPart;
        public readonly float ScrollSpeed;
        public readonly float ScrollFinishError;
        public readonly bool ForceScrollAvailable;
        /// <summary>
        /// A percentage of the screen width that a release drag must exceed to move one child from
        /// the start child.
        /// </summary>
        public readonly int DistanceForForceScroll;

        public readonly AudioClip AudioClipSwipeBack;
        public readonly AudioClip AudioClipSwipeForward;
        //----------------------------------------------

        public ScrollToChildParams(
            ScrollRect scrollRect,
            ScrollableObject[] scrollableObjects,
            bool scrollToChildObjectAvailable,
            ScrollChildTargetPartTypeEnum childTargetPart,
            float scrollSpeed,
            float scrollFinishError,
            bool forceScrollAvailable,
            int distanceForForceScroll,
            AudioClip audioClipSwipeBack,
            AudioClip audioClipSwipeForward)
        {
            ScrollRect = scrollRect;
            // A null scroll rect gives a null transform instead of an exception here.
            ScrollRectTransform = scrollRect != null ? scrollRect.GetComponent<RectTransform>() : null;
            // The array is wrapped, so callers work with the ScrollableList and its
            // null-on-bad-index indexer.
            ScrollableList = new ScrollableList(scrollableObjects);
            ScrollToChildObjectIsAvailable = scrollToChildObjectAvailable;
            ChildTargetPart = childTargetPart;
            ScrollSpeed = scrollSpeed;
            ScrollFinishError = scrollFinishError;
            ForceScrollAvailable = forceScrollAvailable;
            DistanceForForceScroll = distanceForForceScroll;
            AudioClipSwipeBack = audioClipSwipeBack;
            AudioClipSwipeForward = audioClipSwipeForward;
        }

        /// <summary>
        /// Reads ScrollRect.content on every access, so it follows any change of the rect's
        /// content.
        /// </summary>
        public RectTransform Content
        {
            get
            {
                return ScrollRect.content;
            }
        }
        
    }
}
