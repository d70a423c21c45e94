/*
 * Array-backed forward iterator that returns items as object through IIterator. The list
 * constructor copies the list, so later changes to the list are not seen.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Shared.Patterns.Iterator
{
    public class Iterator<T> : IIterator
    {
        private T[] _items;
        private int _position = 0;
      
        public Iterator(T[] items)
        {
            _items = items;
        }

        public Iterator(List<T> items)
        {
            _items = items.ToArray();
        }

        public bool HasNext
        {
            get
            {
                // Iteration also stops at the first null element, even when more items follow it.
                if (_position >= _items.Length || _items[_position] == null)
                {
                    return false;
                }
                
                return true;
            }
        }

        public object Next
        {
            get
            {
                T tmp = _items[_position];
                _position += 1;
                return tmp;
            }
        }
    } 
}
