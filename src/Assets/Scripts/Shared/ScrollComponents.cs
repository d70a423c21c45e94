/*
 * Finds the scroll setup that governs a UI node by walking up from the node through its parents to
 * the first transform that carries a ScrollRect, then bundles that ScrollRect with any
 * ScrollToChild and MultyScrollRectController on the same transform.
 */
using Assets.Scripts.UI_new.Extensions.Scroll;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Shared
{
    public struct ScrollComponents
    {
        private ScrollRect _scrollRect;
        private ScrollToChild _scrollToChild;
        private MultyScrollRectController _multyScrollRectController;

        public ScrollComponents(ScrollRect scrollRect, ScrollToChild scrollToChild,
            MultyScrollRectController multyScrollRectController)
        {
            _scrollRect = scrollRect;
            _scrollToChild = scrollToChild;
            _multyScrollRectController = multyScrollRectController;
        }

        /// <summary>
        /// The GameObject must not be null, since its transform is read before the Transform
        /// overload gets to check for null.
        /// </summary>
        public static ScrollComponents FindComponentsInHierarchy(GameObject node) =>
            FindComponentsInHierarchy(node.transform);

        public static ScrollComponents FindComponentsInHierarchy(Transform node)
        {
            // Reaching past the root without finding a ScrollRect yields a default struct whose
            // three references are all null.
            if (node == null)
            {
                return new ScrollComponents();
            }

            var scrollRectNode = node.GetComponent<ScrollRect>();
            if (scrollRectNode != null)
            {
                var multyScrollRectController = node.GetComponent<MultyScrollRectController>();
                // The two helper components are looked up only on the ScrollRect's own transform,
                // so either may be null in the result.
                var scrollToChild = node.GetComponent<ScrollToChild>();

                return new ScrollComponents(scrollRectNode, scrollToChild, multyScrollRectController);
            }
            
            return FindComponentsInHierarchy(node.parent);
        }

        public ScrollRect ScrollRect
        {
            get { return _scrollRect; }
        }

        public ScrollToChild ScrollToChild
        {
            get { return _scrollToChild; }
        }

        public MultyScrollRectController MultyScrollRectController
        {
            get { return _multyScrollRectController; }
        }
    }
}
