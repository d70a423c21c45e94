/*
 * Configures a scroll view from inspector settings. It packs them, together with the ScrollRect
 * and scrollable items, into ScrollToChildParams for the ScrollToChild on the same object. When
 * scroll components found starting from the parent include a ScrollRect, it adds a
 * MultyScrollRectController so drags can be shared with that outer view. Init runs on Awake unless
 * disabled and can be called again with a new item list, and the array helpers can replace or add
 * items beforehand.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using UnityEngine;
using UnityEngine.UI;
using ScrollableObject = Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects.ScrollableObject;

[RequireComponent(typeof(ScrollRect))]
[RequireComponent(typeof(ScrollToChild))]
public class ScrollRectExtensions : MonoBehaviour
{
    [Header("General")]
    [SerializeField] private bool _canInitOnAwake = true;
    [SerializeField] private ScrollChildTargetPartTypeEnum _childTargetPart = ScrollChildTargetPartTypeEnum.Center;
    [SerializeField] private float _scrollSpeed = 10;
    [SerializeField] private float _scrollFinishError = 0.2f;

    [Header("Scroll objects")]
    [SerializeField] private ScrollableObject[] _scrollableObjects;

    [Header("Scroll to child settings")]
    [SerializeField] private bool _scrollToChildObjectAvailable;

    [Header("Audio settings")]
    [SerializeField] private AudioClip _audioClipSwipeBack;
    [SerializeField] private AudioClip _audioClipSwipeForward;

    [Header("Force scroll settings")]
    [SerializeField] private bool _forceScrollAvailable;
    [Range(0, 100)] [SerializeField] private int _distanceForForceScroll = 5;

    private MultyScrollRectController _multyScrollRectController;
    private ScrollToChild _scrollToChild;

    private void Awake()
    {
        if (_canInitOnAwake)
        {
            Init();
        }
    }

    public void Init(bool jumpToNearestChildOnNextFrame = true, List<ScrollableObject> scrollableObjects = null)
    {
        // A null or empty list keeps the current array, so passing nothing reuses the inspector
        // items.
        if (scrollableObjects != null && scrollableObjects.Count > 0)
        {
            _scrollableObjects = scrollableObjects.ToArray();
        }

        InitScrollToChild(jumpToNearestChildOnNextFrame);
        InitMultyScrollRectController();
    }

    public void ClearScrollableObjectsArray()
    {
        _scrollableObjects = new ScrollableObject[0];
    }

    /// <summary>
    /// Grows the array by one on each call. ScrollToChild holds the array passed at Init, so added
    /// items reach it only through a later Init.
    /// </summary>
    public void AddScrollableObject(ScrollableObject obj)
    {
        Array.Resize(ref _scrollableObjects, _scrollableObjects.Length + 1);
        _scrollableObjects[_scrollableObjects.Length - 1] = obj;
    }

    private void InitScrollToChild(bool jumpToNearestChildOnNextFrame)
    {
        var scrollToChildParams = new ScrollToChildParams(
            GetComponent<ScrollRect>(),
            _scrollableObjects,
            _scrollToChildObjectAvailable,
            _childTargetPart,
            _scrollSpeed,
            _scrollFinishError,
            _forceScrollAvailable,
            _distanceForForceScroll,
            _audioClipSwipeBack,
            _audioClipSwipeForward);

        _scrollToChild = GetComponent<ScrollToChild>();
        _scrollToChild.Init(scrollToChildParams, jumpToNearestChildOnNextFrame);
    }

    private void InitMultyScrollRectController()
    {
        var parentScrollComponents = ScrollComponents.FindComponentsInHierarchy(gameObject.transform.parent);
        // Starting the search at the parent is what finds an enclosing scroll view; a controller
        // is added only when one is found there.
        if (!ReferenceEquals(parentScrollComponents.ScrollRect, null))
        {
            var currentScrollComponents = ScrollComponents.FindComponentsInHierarchy(gameObject);

            // A second Init leaves an existing controller as it is and only logs a warning.
            if (gameObject.GetComponent<MultyScrollRectController>() == null)
            {
                _multyScrollRectController = gameObject.AddComponent<MultyScrollRectController>();
                _multyScrollRectController.Init(currentScrollComponents, parentScrollComponents);
            }
            else
            {
                Debug.LogWarning("already have scroll rect");
            }
        }
    }
}
