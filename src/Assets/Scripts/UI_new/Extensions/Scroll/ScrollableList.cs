/*
 * Ordered wrapper around the scrollable children, built once from an array. Its indexer logs and
 * returns null for an out-of-range index instead of throwing, so a missing child shows up as null
 * at the caller.
 */
using System.Collections.Generic;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using UnityEngine;

namespace Assets.Scripts.UI_new.Extensions.Scroll
{
    public class ScrollableList
    {
        private List<ScrollableObject> _scrollableList;

        public ScrollableList(ScrollableObject[] objects)
        {
            _scrollableList = new List<ScrollableObject>(objects.Length);
            for (int i = 0; i < objects.Length; i++)
            {
                // Each entry is resolved through GetComponent<ScrollableObject>() on its
                // GameObject, so the stored reference is the first ScrollableObject component
                // found there.
                _scrollableList.Add(objects[i].GetComponent<ScrollableObject>());
            }
        }
        
        public int Length
        {
            get { return _scrollableList.Count; }
        }

        public int IndexOf(ScrollableObject child)
        {
            return _scrollableList.IndexOf(child);
        }
        
        public bool Contains(ScrollableObject child)
        {
            return _scrollableList.Contains(child);
        }
        
        public ScrollableObject this[int index]
        {
            get
            {
                // Both ends are checked, so -1, as returned for no nearest child, also gives null.
                if (index >= 0 && index < _scrollableList.Count)
                {
                    return _scrollableList[index];
                }
                else
                {
                    Debug.Log("ScrollableList. Index out of range error!");
                    
                    return null;
                }
            }
        }
    }
}
