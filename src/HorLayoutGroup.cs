/*
 * Manages one horizontal row of UI children with a fixed capacity, set up in code rather than in
 * the inspector. Init fetches the required layout and size-fitter components, copies the layout
 * settings onto them and creates the child list, so it must run before any other member. AddChild
 * accepts children only while there is free space. Children are removed from the end only, either
 * dropped from tracking or also destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalLayoutGroup))]
[RequireComponent(typeof(ContentSizeFitter))]
[RequireComponent(typeof(RectTransform))]
public class HorLayoutGroup : MonoBehaviour
{
    private RectTransform _rectTransform;
    private HorizontalLayoutGroup _horizontalLayoutGroup;
    private ContentSizeFitter _contentSizeFitter;

    /// <summary>
    /// Only children added through AddChild are tracked here, in insertion order, not every
    /// transform under this object.
    /// </summary>
    private List<RectTransform> _childs;

    private int _childLimit;
    public int ChildsCount { get { return _childs.Count; } }
    /// <summary>
    /// Capacity left in the row, e.g. a limit of 4 with 3 children gives 1; VertHorLayoutGroup
    /// opens a new row when this reaches zero.
    /// </summary>
    public int FreeSpaceCount { get { return _childLimit - _childs.Count; } }

    public void Init(
        TextAnchor childAlignment, 
        ContentSizeFitter.FitMode horFitMode, 
        ContentSizeFitter.FitMode vertFitMode,
        float spacing,
        int childLimit,
        bool _controlChildSizeWidth, 
        bool _controlChildSizeHeight, 
        bool _childForceExpandWidth, 
        bool _childForceExpandHeight)
    {
        _rectTransform = GetComponent<RectTransform>();
        _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
        _contentSizeFitter = GetComponent<ContentSizeFitter>();

        _horizontalLayoutGroup.childAlignment = childAlignment;
        _horizontalLayoutGroup.spacing = spacing;
        _horizontalLayoutGroup.childControlWidth = _controlChildSizeWidth;
        _horizontalLayoutGroup.childControlHeight = _controlChildSizeHeight;
        _horizontalLayoutGroup.childForceExpandWidth = _childForceExpandWidth;
        _horizontalLayoutGroup.childForceExpandHeight = _childForceExpandHeight;
        _contentSizeFitter.horizontalFit = horFitMode;
        _contentSizeFitter.verticalFit = vertFitMode;

        _childLimit = childLimit;
        // The list stays null until this runs, so ChildsCount and FreeSpaceCount throw if read
        // before Init.
        _childs = new List<RectTransform>(_childLimit);
    }

    public bool AddChild(RectTransform child)
    {
        if (FreeSpaceCount > 0)
        {
            child.SetParent(_rectTransform);
            // SetParent keeps the world scale by default, so the local scale is reset to one to
            // match the row.
            child.localScale = Vector3.one;
            _childs.Add(child);
            return true;
        }
        else
        {
            Debug.LogWarning("HorLayoutGroup. Can not add child: group is full!");
            return false;
        }
    }

    public RectTransform GetChild(int index)
    {
        if (index >= 0 && index < _childs.Count)
        {
            return _childs[index];
        }
        else
        {
            Debug.LogWarning("HorLayoutGroup. Can not get child at index: " + index + ". List is empty!");
            return null;
        }
    }

    public void RemoveLastChild(bool destroy = false)
    {
        if (ChildsCount > 0)
        {
            if (destroy)
            {
                // Destroy only takes effect at the end of the frame, so the object is first moved
                // far away to keep it from showing in the meantime.
                _childs[_childs.Count - 1].position = new Vector3(5000, 5000, 5000);
                Destroy(_childs[_childs.Count - 1].gameObject);
            }

            // Without destroy, the object stays parented under this row and is only dropped from
            // tracking.
            _childs.RemoveAt(_childs.Count - 1);
        }
    }

    public void Clean(bool destroy = false)
    {
        // Empties the row one child at a time from the end, destroying each one when asked.
        while (_childs.Count > 0)
        {
            RemoveLastChild(destroy);
        }
    }
}
