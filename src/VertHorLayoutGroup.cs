/*
 * Lays children out as a grid of rows: this object's vertical layout stacks HorLayoutGroup rows,
 * and each row lines children up horizontally. AddChild first sizes each child to the cell size,
 * then puts it in the last row, opening a new one when there are no rows or the last row is full.
 * Rows are built at runtime from the inspector settings below, passed to HorLayoutGroup.Init.
 * Awake must run before AddChild or Clean, since it creates the row list. Clean removes every row
 * and resets the index so the next child starts a fresh row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(VerticalLayoutGroup))]
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(RectTransform))]
public class VertHorLayoutGroup : MonoBehaviour
{
    #region Inspector Fields

    [Header("Global")]
    [SerializeField]
    private Vector2 _cellSize;

    [Header("Horizontal groups settings")]
    [SerializeField]
    private TextAnchor _horizontalChildAlignment;
    [SerializeField]
    private ContentSizeFitter.FitMode _horizontalFitMode;
    [SerializeField]
    private ContentSizeFitter.FitMode _verticalFitMode;
    [SerializeField]
    private float _horizontalSpacing;
    /// <summary>
    /// Capacity of each new row; with a limit of 0 every AddChild opens a new row that then refuses
    /// the child.
    /// </summary>
    [SerializeField]
    private int _horizontalChildLimit;
    [SerializeField]
    private bool _horControlChildSizeWidth;
    [SerializeField]
    private bool _horControlChildSizeHeight;
    [SerializeField]
    private bool _horChildForceExpandWidth;
    [SerializeField]
    private bool _horChildForceExpandHeight;

    #endregion

    #region Private Fields

    private RectTransform _rectTransform;
    private List<HorLayoutGroup> _horizontalGroups;
    /// <summary>
    /// Index of the last row, which equals the row count minus one because rows are only appended
    /// and all removed together; -1 means no rows.
    /// </summary>
    private int _currentHorizontalGroup;

    #endregion

    #region Unity Lifecycle Methods

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _horizontalGroups = new List<HorLayoutGroup>(10);
        _currentHorizontalGroup = -1;
    }

    #endregion

    #region Public Methods

    public void AddChild(RectTransform child)
    {
        child.sizeDelta = _cellSize;
        // The bool returned by the row is not checked here.
        GetHorizontalGroup().AddChild(child);
    }

    public void Clean(bool destroy = false)
    {
        while (_horizontalGroups.Count > 0)
        {
            // Destroying the row's GameObject also takes along any children still parented to it,
            // so even with destroy false they go away unless moved elsewhere first.
            _horizontalGroups[0].Clean(destroy);
            Destroy(_horizontalGroups[0].gameObject);
            _horizontalGroups.RemoveAt(0);
        }

        // Reset so the next AddChild starts by creating a new row.
        _currentHorizontalGroup = -1;
    }

    #endregion

    #region Private Methods

    private HorLayoutGroup GetHorizontalGroup()
    {
        if (_currentHorizontalGroup == -1)
        {
            //empty list, create new horizontal group
            return CreateHorizontalGroup();
        }
        else
        {
            HorLayoutGroup currentGroup = _horizontalGroups[_currentHorizontalGroup];
            // Example: with a limit of 3, the fourth child finds FreeSpaceCount 0 here and a
            // second row is created below the first.
            if (currentGroup.FreeSpaceCount == 0)
            {
                //current horizontal group is full, create new one
                return CreateHorizontalGroup();
            }
            else
            {
                return currentGroup;
            }
        }
    }

    private HorLayoutGroup CreateHorizontalGroup()
    {
        GameObject newGo = new GameObject("Horizontal layout group");
        RectTransform newRectTransform = newGo.AddComponent<RectTransform>();
        // Parented under this object so the vertical layout stacks rows in the order they are
        // created.
        newRectTransform.SetParent(_rectTransform);
        newRectTransform.localScale = Vector3.one;
        HorLayoutGroup component = newGo.AddComponent<HorLayoutGroup>();
        // HorLayoutGroup has no setup of its own, so Init must run right after AddComponent and
        // before any child is added.
        component.Init(
            _horizontalChildAlignment,
            _horizontalFitMode,
            _verticalFitMode,
            _horizontalSpacing,
            _horizontalChildLimit,
            _horControlChildSizeWidth,
            _horControlChildSizeHeight,
            _horChildForceExpandWidth,
            _horChildForceExpandHeight);

        _horizontalGroups.Add(component);
        // Keeps the index pointing at the row just appended.
        _currentHorizontalGroup++;

        return component;
    }

    #endregion
}
