/*
 * Sizes a horizontal paging layout to a canvas found by tag, using the popup tag when flagged.
 * Each child page gets the canvas width plus 30 and the full canvas height, and the content rect
 * is widened to hold them. Update reapplies the sizes whenever the canvas size differs from the
 * last one applied. Init builds the child list from the inspector array plus any extra children,
 * and it must run before Resize, which reads the canvas and list that Init sets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class ContentResizer : MonoBehaviour
    {
        [SerializeField] private bool _doNotInitOnAwake;
        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform[] _childs;
        [SerializeField] private ScrollToChild _scrollToChild;
        [SerializeField] private bool _isPopup;

        private List<RectTransform> _childRects;
        private RectTransform _canvasRoot;
        /// <summary>
        /// Last canvas size applied; Init resets it to zero so the first Resize after Init applies
        /// sizes unless the canvas itself has zero size.
        /// </summary>
        private Vector2 _currentScreenHeight;
        private bool _isInitialized;

        private const float AdditionalWidth = 30f;

        private void Awake()
        {
            if (!_doNotInitOnAwake)
            {
                Init(null, false, true);
            }
        }

        private void Update()
        {
            if (_isInitialized)
            {
                // Runs in edit mode too because of ExecuteInEditMode; the size comparison inside
                // Resize makes this do nothing while the canvas size is unchanged.
                Resize(false, true);
            }
        }

        public void Init(List<RectTransform> children = null, bool forceResize = false, 
            bool jumpToCurrentChildOnNextFrame = false, bool updateCanvases = false, bool setPositions = false)
        {
            _isInitialized = true;
            _currentScreenHeight = Vector2.zero;

            _childRects = new List<RectTransform>(16);
            _childRects.AddRange(_childs);

            if (children != null)
            {
                _childRects.AddRange(children);
            }
            
            FindCanvasRoot();
            Resize(forceResize, jumpToCurrentChildOnNextFrame, updateCanvases, setPositions);
        }
        
        public void Resize(bool forceResize = false, 
                    bool jumpToCurrentChildOnNextFrame = false, bool updateCanvases = false, bool setPositions = false)
        {
            var canvasRect = _canvasRoot.rect.size;

            if (_currentScreenHeight != canvasRect || forceResize || updateCanvases || setPositions)
            {
                _currentScreenHeight = canvasRect;
                // With two or more children, one page's width is left out of the content width:
                // for an 800 by 600 canvas and 3 children the content is 800*2 + 30*3 = 1690 wide
                // and each child is 830 by 600.
                var childSizeFor = _childRects.Count <= 1 ? _childRects.Count : _childRects.Count - 1;

                _content.sizeDelta = new Vector2(canvasRect.x * childSizeFor + AdditionalWidth * _childRects.Count, 0f);
                var childSize = new Vector2(canvasRect.x + AdditionalWidth, canvasRect.y);

                foreach (var child in _childRects)
                {
                    child.sizeDelta = childSize;
                }

                if (updateCanvases)
                {
                    Canvas.ForceUpdateCanvases();
                }

                if (setPositions)
                {
                    // Lays children side by side at multiples of the child width, for example 0,
                    // 830 and 1660 in the example above.
                    for (int i = 0; i < _childRects.Count; i++)
                    {
                        RectTransform rect = _childRects[i];
                        var pos = rect.localPosition;
                        pos.x = i * childSize.x;
                        rect.localPosition = pos;
                    }
                }

                // The jump to the current child happens only in play mode, so editor updates only
                // resize.
                if (Application.isPlaying)
                {
                    if (jumpToCurrentChildOnNextFrame)
                    {
                        _scrollToChild.JumpToCurrentChildOnNextFrame();
                    }
                }
            }
        }

        private void FindCanvasRoot()
        {
            var canvasRoot = GameObject.FindWithTag(
                !_isPopup
                    ? "CanvasRoot"
                    : "CanvasRootPopup");
            if (canvasRoot != null)
                _canvasRoot = canvasRoot.GetComponent<RectTransform>();
        }
    }
}
