/*
 * Snaps a Unity ScrollRect so that one child at a time sits in view, and keeps track of which
 * child is current. Init numbers the children and gives each an evenly spaced normalized scroll
 * position, then picks the child nearest the present scroll position as the current one.
 * Programmatic scrolls and the end of a drag work the same way: they compute a content position
 * for the chosen child, convert it to a normalized scroll value and tween towards it with DOTween.
 * Each tween uses this gameObject as its id, so a new tween or a new drag kills the running one.
 * While a tween runs, Update swaps the active child whenever the nearest one changes and plays one
 * swipe sound. OnScrollFinished stops that tracking and notifies every child.
 */
using System;
using System.Collections;
using Assets.Scripts.Tutor;
using Assets.Scripts.TweenWrap;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using Assets.Scripts.UI_new.MenuMain;
using LorbeRen;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    public class ScrollToChild : MonoBehaviour,IBeginDragHandler,IDragHandler,IEndDragHandler
    {
        public ScrollToChildParams _params;

        public Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects.ScrollableObject CurrentScrollableObject
        {
            get { return _currentScrollableObject; }
        }

        /// <summary>
        /// When true, Update re-checks the nearest child every frame; it is set when a scroll
        /// starts and cleared by OnBeginDrag and OnScrollFinished.
        /// </summary>
        private bool _canScrollToChildObject;
        private ScrollableObject _currentScrollableObject;
        private Vector3 _targetPos;
        private float _scrollSpeed = 0.15f;
        private Ease _scrollEase = Ease.InOutSine;

        /// <summary>
        /// Normalized scroll value for each child, in list order, from 0 for the first child to 1
        /// for the last; it stays null until Init runs with a non-empty list.
        /// </summary>
        private float[] _normalizedPositions;

        /// <summary>
        /// Spacing between neighbouring entries of _normalizedPositions, for example 0.25 for five
        /// children.
        /// </summary>
        private float _stepSize;
        /// <summary>
        /// Nearest child when the drag began; a force scroll moves at most one step away from this
        /// index.
        /// </summary>
        private int _childIndexOnStartDrag;
        /// <summary>
        /// Allows a single swipe sound; CheckChildMenusActivity clears it after the first change of
        /// child.
        /// </summary>
        private bool _canPlaySwipeSound = false;
        /// <summary>
        /// Set as a side effect of each CalculateTargetPosition call and read later to choose
        /// between the forward and back swipe clips.
        /// </summary>
        private bool _movingForvard;

        public bool DragEnabled { get; private set; }
        /// <summary>
        /// Stays null when the object has no MarkedObject component, and is passed to the tutorial
        /// scroll check either way.
        /// </summary>
        private string _markedObjectName;
        //------------------------------------------------------------------

        void Update()
        {
            // Tracking is needed only while a tween moves the content; during a drag OnDrag does
            // the same check itself.
            if (_canScrollToChildObject)
            {
                CheckChildMenusActivity();
            }
        }
        
        /// <summary>
        /// Must run before any other call that reads _params; only JumpToChildMenu waits for it.
        /// </summary>
        public void Init(ScrollToChildParams initParams,bool jumpToNearestChildOnNextFrame)
        {
            _params = initParams;
			
            //assign indexes to every menu
            for (int i = 0; i < _params.ScrollableList.Length; i++)
            {
                _params.ScrollableList[i].SetIndex(i);
            }

            if (_params.ScrollableList.Length > 0)
            {
                _normalizedPositions = new float[_params.ScrollableList.Length];

                // A single child gets step 1 to avoid dividing by zero; with five children the
                // step is 1/4 and the positions are 0, 0.25, 0.5, 0.75 and 1.
                if (_params.ScrollableList.Length == 1)
                {
                    _stepSize = 1f;
                }
                else
                {
                    _stepSize = 1f/(_params.ScrollableList.Length-1);
                }
                
                for (var i = 0; i < _params.ScrollableList.Length; i++)
                {
                    _normalizedPositions[i] = i * _stepSize;
                }
            }

            // With an empty list the nearest index is -1; the list indexer then logs and returns
            // null, which leads to the warning below.
            _currentScrollableObject = _params.ScrollableList[FindIndexOfNearestChild()];
            if (_currentScrollableObject == null)
            {
                Debug.LogWarning("ScrollToChild. Can not find _currentScrollableObject!");
            }

            if (jumpToNearestChildOnNextFrame)
            {
                JumpToCurrentChildOnNextFrame();
            }

            EnableDrag();

            MarkedObject markedObject = gameObject.GetComponent<MarkedObject>();
            if (markedObject != null)
            {
                _markedObjectName = markedObject.UniqueName;
            }
        }

        public void JumpToCurrentChildOnNextFrame()
        {
            StartCoroutine(JumpToCurrentChildOnNextFrameCoro());
        }

        IEnumerator JumpToCurrentChildOnNextFrameCoro()
        {
            // Defers the jump until the end of the current frame, so it runs after this frame's
            // updates rather than inside Init.
            yield return new WaitForEndOfFrame();
            JumpToChildMenu(_currentScrollableObject);
        }

        public void ScrollToChildMenu(GameObject go)
        {
            var scrollableObject = go.GetComponent<ScrollableObject>();
            if (scrollableObject == null)
            {
                Debug.LogError("GameObject " + go.name + " does not have a ScrollableObject component!");
                return;
            }
            
            ScrollToChildMenu(scrollableObject);
        }
        
        public void ScrollToChildMenu(ScrollableObject scrollableObject)
        {
            // An object from another list is rejected with an error; when scrolling to children is
            // switched off, the call is ignored without a message.
            if (!_params.ScrollableList.Contains(scrollableObject))
            {
                Debug.LogError("ScrollToChild. ScrollableList does not contain this object" + scrollableObject + "!");
                return;
            }
			
            if (!_params.ScrollToChildObjectIsAvailable)
                return;

            // Turns on per-frame child tracking and allows one swipe sound for this scroll.
            _canScrollToChildObject = true;
            _canPlaySwipeSound = true;

            _targetPos = CalculateTargetPosition(scrollableObject);
            DoTweenToPosition(_targetPos, _scrollEase, _scrollSpeed);
        }

        public void ScrollToPreviousChildMenu()
        {
            // Does nothing when the current child is already the first one.
            int p = _currentScrollableObject.GetIndex();
            if (p > 0)
            {
                ScrollToChildMenu(_params.ScrollableList[p - 1]);
                _canScrollToChildObject = true;
                _canPlaySwipeSound = true;
            }
        }

        public void ScrollToNextChildMenu()
        {
            // Does nothing when the current child is already the last one.
            int p = _currentScrollableObject.GetIndex();
            if (p < _params.ScrollableList.Length - 1)
            {
                ScrollToChildMenu(_params.ScrollableList[p + 1]);
                _canScrollToChildObject = true;
                _canPlaySwipeSound = true;
            }
        }

        /// <summary>
        /// Polls once per frame until Init has assigned _params, then jumps.
        /// </summary>
        IEnumerator TryInstantlyMoveCoro(ScrollableObject targetScrollableObject)
        {
            while (_params == null)
                yield return null;

            JumpToChildMenu(targetScrollableObject);
        }
        
        public void JumpToChildMenu(ScrollableObject scrollableObject)
        {
            if (scrollableObject == null)
            {
                return;
            }
            
            if (_params == null)
            {
                // If Init has not run yet, the jump is retried through a coroutine on
                // CoroutineHelper.instance.
                CoroutineHelper.instance.StartCoroutine(TryInstantlyMoveCoro(scrollableObject));
                return;
            }

            // Sets the scroll position directly without a tween, then updates the current child
            // right away, so no swipe sound is armed for this move.
            Vector3 targetPos = CalculateTargetPosition(scrollableObject);
            float normalizedPos = ConvertContentPositionToScrollNormalizedPosition(targetPos);

            Utils.SetNormalizedPosition(_params.ScrollRect, normalizedPos);

            CheckChildMenusActivity();
        }

        public void ScrollToPosition(Vector3 targetPos)
        {
            ScrollToPosition(targetPos, _scrollEase, _scrollSpeed);
        }

        /// <summary>
        /// By default the target is first clamped to the content bounds through
        /// ClampScrollDistance.
        /// </summary>
        public void ScrollToPosition(Vector3 targetPos, Ease ease, float duration, bool clampScrollDistance = true)
        {
            if(clampScrollDistance)
                targetPos = ClampScrollDistance(targetPos);

            _canScrollToChildObject = true;
            _canPlaySwipeSound = true;
            
            DoTweenToPosition(targetPos,ease,duration);
        }

        /// <summary>
        /// The duration is in seconds; for example, _scrollSpeed gives a 0.15 s scroll.
        /// </summary>
        private void DoTweenToPosition(Vector3 targetPos, Ease ease, float duration)
        {
            var normalizedPos = ConvertContentPositionToScrollNormalizedPosition(targetPos);

            // Kills the earlier tween with this id without completing it, so that tween's
            // OnScrollFinished does not fire.
            DOTween.Kill(gameObject, false);
            DOTween.To(() => Utils.GetNormalizedPosition(_params.ScrollRect),
                    x => Utils.SetNormalizedPosition(_params.ScrollRect, x), normalizedPos, duration)
                .SetEase(ease).OnComplete(OnScrollFinished)
                .SetId(gameObject);
        }

        /// <summary>
        /// If the tutorial forbids scrolling, the drag is ignored; otherwise any running snap tween
        /// stops, and the nearest child is recorded as the start point for a force scroll.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (CheckTutorActivityState())
                return;
            
            if (!DragEnabled)
                return;
            
            DOTween.Kill(gameObject, false);
            _canScrollToChildObject = false;
            _childIndexOnStartDrag = FindIndexOfNearestChild();
        }
        
        public void OnDrag(PointerEventData eventData)
        {
            if (CheckTutorActivityState())
                return;
            
            if (!DragEnabled)
                return;

            // Makes the current child follow the finger while the drag goes on.
            CheckChildMenusActivity();
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            if (CheckTutorActivityState())
                return;
            
            if (!DragEnabled)
                return;
            
            // When scrolling to children is switched off, the content stays wherever the drag left
            // it.
            if (!_params.ScrollToChildObjectIsAvailable)
                return;

            var nearestChildIndex = FindIndexOfNearestChild();
            if (nearestChildIndex == -1)
            {
                Debug.LogError("Can not find nearest menu!");
                return;
            }

            // A force scroll is possible only when it is enabled and the pointer was still moving
            // on release; otherwise the content snaps to the nearest child.
            if (CanDoForceScroll(eventData))
            {
                CalculateTargetPosForForceScroll(eventData, nearestChildIndex);
                
                // Only the force scroll path arms the swipe sound.
                _canPlaySwipeSound = true;
            }
            else
            {
                _targetPos = CalculateTargetPosition(_params.ScrollableList[nearestChildIndex]);
            }

            _canScrollToChildObject = true;
            
            DoTweenToPosition(_targetPos, Ease.InOutSine, _scrollSpeed);
        }

        /// <summary>
        /// DragEnabled and ScrollRect.enabled are switched together; CheckTutorActivityState brings
        /// them back into step after the tutorial lock ends.
        /// </summary>
        public void EnableDrag()
        {
            DragEnabled = true;
            _params.ScrollRect.enabled = true;
        }

        public void DisableDrag()
        {
            DragEnabled = false;
            _params.ScrollRect.enabled = false;
        }
        
        /// <summary>
        /// Runs when a tween completes; killed tweens never reach it.
        /// </summary>
        void OnScrollFinished()
        {
            _canScrollToChildObject = false;
            CheckChildMenusActivity();

            ResetStateOfHIddenChilds();
        }

        void ResetStateOfHIddenChilds()
        {
            for (int i = 0; i < _params.ScrollableList.Length; i++)
            {
                _params.ScrollableList[i].HandleScrollFinished();
            }
        }


        /// <summary>
        /// Has a side effect: while the tutorial forbids scrolling for this marked object, it
        /// disables the ScrollRect and returns true. Otherwise it restores ScrollRect.enabled to
        /// DragEnabled and returns false.
        /// </summary>
        private bool CheckTutorActivityState()
        {
            if (TutorScrollViewToggle.IsScrollForbidden(_markedObjectName))
            {
                if (_params.ScrollRect.enabled)
                {
                    _params.ScrollRect.enabled = false;
                }
                return true;
            }
            else
            {
                if (DragEnabled != _params.ScrollRect.enabled)
                {
                    _params.ScrollRect.enabled = DragEnabled;
                }
            }
            
            return false;
        }

        #region Calculations

        /// <summary>
        /// Returns the child's local position, shifted so that the chosen part of the child lines
        /// up with the viewport. Example: child width 800 and viewport 600 give +100 for Start and
        /// -100 for End; Center adds nothing. It also sets _movingForvard by comparing squared
        /// magnitudes of the target and the current content position, after shifting both by the
        /// same constant vector.
        /// </summary>
        Vector3 CalculateTargetPosition(ScrollableObject targetScrollableObject)
        {
            Vector3 scrollChildTargetPartPos = Vector3.zero;
            float scrollpos = 0f;

            //get free viewport space for scrolling
            float widthViewport = Utils.GetViewportSizeForScrollAxis(_params.ScrollRect);

            switch (_params.ChildTargetPart)
            {
                case ScrollChildTargetPartTypeEnum.Start:
                    if (_params.ScrollRect.horizontal)
                    {
                        scrollpos = (targetScrollableObject.GetWidth() - widthViewport) / 2f;
                        scrollChildTargetPartPos = new Vector3(scrollpos, 0, 0);
                    }
                    else
                    {
                        scrollpos = (targetScrollableObject.GetHeight() - widthViewport) / 2f;
                        scrollChildTargetPartPos = new Vector3(0, scrollpos, 0);
                    }
                    break;
                case ScrollChildTargetPartTypeEnum.End:
                    if (_params.ScrollRect.horizontal)
                    {
                        scrollpos = (widthViewport - targetScrollableObject.GetWidth()) / 2f;
                        scrollChildTargetPartPos = new Vector3(scrollpos, 0, 0);
                    }
                    else
                    {
                        scrollpos = (widthViewport - targetScrollableObject.GetHeight()) / 2f;
                        scrollChildTargetPartPos = new Vector3(0, scrollpos, 0);
                    }
                    break;
                case ScrollChildTargetPartTypeEnum.Center:
                    break;
            }

            var pos = targetScrollableObject.GetLocalPosition() + scrollChildTargetPartPos;

            var offset = new Vector3(555f, 0, 0);

            pos += offset;

            var contentPos = _params.Content.localPosition + offset;

            _movingForvard = pos.sqrMagnitude < contentPos.sqrMagnitude;

            return targetScrollableObject.GetLocalPosition() + scrollChildTargetPartPos;
        }

        /// <summary>
        /// Converts a content position into a normalized scroll value along the scroll axis.
        /// Example: content width 2000, viewport 600, pivot.x 0.5 gives a scrollable size of 1400.
        /// x = 0 becomes 700 and yields 0.5, x = 700 yields 0 and x = -700 yields 1. Content that
        /// fits in the viewport always yields 0.
        /// </summary>
        float ConvertContentPositionToScrollNormalizedPosition(Vector3 pos)
        {
            float value = 0f;
            
            float viewportSize = Utils.GetViewportSizeForScrollAxis(_params.ScrollRect);

            if (_params.ScrollRect.horizontal)
            {
                var totalContentSize = _params.Content.rect.width - viewportSize;
                if (totalContentSize > 0)
                {
                    pos.x += totalContentSize * (1 - _params.Content.pivot.x);
                    pos.x += viewportSize * (0.5f - _params.Content.pivot.x);
                    value = 1f-pos.x / totalContentSize;
                } 
            }
            else
            {
                var totalContentSize = _params.Content.rect.height - viewportSize;
                if (totalContentSize > 0)
                {
                    pos.y += totalContentSize * (1 - _params.Content.pivot.y);
                    pos.y += viewportSize * (0.5f - _params.Content.pivot.y);
                    value = 1f-pos.y / totalContentSize;
                }
            }

            return value;
        }

        /// <summary>
        /// Linear search for the entry closest to the current scroll value, where the strict
        /// comparison gives ties to the lower index. Example: positions 0, 0.25, 0.5, 0.75, 1 and
        /// scroll value 0.6 give index 2. Values beyond 0 or 1 pick the first or last child. The
        /// result is -1 only when no positions exist.
        /// </summary>
        public int FindIndexOfNearestChild()
        {
            int value = -1;

            if (_normalizedPositions == null || _normalizedPositions.Length == 0)
                return value;

            float position = Utils.GetNormalizedPosition(_params.ScrollRect);

            var minError = Mathf.Infinity;
            for (int i = 0; i < _normalizedPositions.Length; i++)
            {
                var distance = _normalizedPositions[i] - position;
                float error = Mathf.Abs(distance);

                if (error < minError)
                {
                    minError = error;
                    value = i;
                }
            }

            return value;
        }

        bool CanDoForceScroll(PointerEventData eventData)
        {
            return _params.ForceScrollAvailable && eventData.IsPointerMoving();
        }

        /// <summary>
        /// The threshold is DistanceForForceScroll hundredths of the screen width; for example,
        /// width 1000 and distance 10 give 100 pixels. A negative drag goes to the child after the
        /// start child and a positive one to the child before it; at either end of the list the
        /// target stays on the start child. A shorter drag snaps to the nearest child.
        /// </summary>
        void CalculateTargetPosForForceScroll(PointerEventData eventData, int nearestInedx)
        {
            var currentDragDistance = 0f;

            if (_params.ScrollRect.horizontal)
            {
                currentDragDistance = eventData.position.x - eventData.pressPosition.x;
            }
            else
            {
                currentDragDistance = eventData.position.y - eventData.pressPosition.y;
            }

            if (Math.Abs(currentDragDistance) > ScreenResolution.width/100 * _params.DistanceForForceScroll)
            {
                if (currentDragDistance < 0 && _childIndexOnStartDrag + 1 < _params.ScrollableList.Length)
                {
                    _targetPos = CalculateTargetPosition(_params.ScrollableList[_childIndexOnStartDrag + 1]);
                }
                else if (currentDragDistance > 0 && _childIndexOnStartDrag > 0)
                {
                    _targetPos = CalculateTargetPosition(_params.ScrollableList[_childIndexOnStartDrag - 1]);
                }
                else
                {
                    _targetPos = CalculateTargetPosition(_params.ScrollableList[_childIndexOnStartDrag]);
                }
            }
            else
            {
                _targetPos = CalculateTargetPosition(_params.ScrollableList[nearestInedx]);
            }
        }

        #endregion
        

        #region ChildMenusActivity

        /// <summary>
        /// Deactivates the old current child and activates the new one only when the nearest index
        /// changes. The sound direction comes from _movingForvard, which was set by the last
        /// CalculateTargetPosition call.
        /// </summary>
        void CheckChildMenusActivity()
        {
            int nearestIndex = FindIndexOfNearestChild();
            if (_currentScrollableObject.GetIndex() != nearestIndex)
            {
                _currentScrollableObject.SetActive(false);
                _params.ScrollableList[nearestIndex].SetActive(true);
                _currentScrollableObject = _params.ScrollableList[nearestIndex];
                
                if (_canPlaySwipeSound)
                {
                    if (_movingForvard)
                    {
                        SoundManager.PlaySound(SoundTypes.UI, _params.AudioClipSwipeForward);
                    }
                    else
                    {
                        SoundManager.PlaySound(SoundTypes.UI, _params.AudioClipSwipeBack);
                    }
                    _canPlaySwipeSound = false;
                }
            }
        }
#endregion

	    #region new carousel
	    
	    /// <summary>
	    /// Returns the child whose normalized position lies within 0.01 of the given value, or
	    /// null. Example: with four children at 0, 0.333, 0.667 and 1, the value 0.335 returns the
	    /// second child.
	    /// </summary>
	    public ScrollableObject ObjectFromPosition(float position)
	    {
		    for (int i = 0; i < _normalizedPositions.Length; i++)
		    {
			    if (Mathf.Abs(_normalizedPositions[i] - position) < 0.01f)
			    {
				    return _params.ScrollableList[i];
			    }
		    }

		    return null;
	    }

	    /// <summary>
	    /// True while the given value lies within 0.97 of a step of the child's position. Example:
	    /// step 0.25 and a child at 0.5 give true only for values between 0.2575 and 0.7425.
	    /// </summary>
	    public bool IsVisibleOnScreen(ScrollableObject scrollable, float position)
	    {
		    return Mathf.Abs(position - _normalizedPositions[scrollable.GetIndex()]) < _stepSize * 0.97f;
	    }

	    public float GetNormalizedPosition()
	    {
		    return Utils.GetNormalizedPosition(_params.ScrollRect);
	    }

	    /// <summary>
	    /// Clamps only the scroll-axis coordinate to the range from minus half the canvas size to
	    /// the content size minus half the canvas size. Example: canvas width 1080 and content
	    /// width 3000 give the range -540 to 2460.
	    /// </summary>
	    public Vector3 ClampScrollDistance(Vector3 distance)
	    {
		    if (_params.ScrollRect.horizontal)
		    {
			    distance.x = Mathf.Clamp(distance.x, -MenuController.CanvasWidth / 2f,
				    _params.Content.sizeDelta.x  - MenuController.CanvasWidth / 2f );
		    }
		    else
		    {
			    distance.y = Mathf.Clamp(distance.y, -MenuController.CanvasHeight / 2f,
				    _params.Content.sizeDelta.y  - MenuController.CanvasHeight / 2f);
		    }
		    
		    return distance;
	    }
	    #endregion new carousel
    }
}
