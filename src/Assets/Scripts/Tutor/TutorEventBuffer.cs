/*
 * Queues tutor events in a growable ring buffer of reusable records, and lets tutor steps match
 * and consume them. TutorEventManager.Dispatch adds a record only while the tutor is active.
 * VerifyEvents, UseEvent and GetEvent read records from the oldest onward. A successful match
 * removes the matched record and every older one, and sets a flag that EndEventChecking reads. If
 * a Begin/End checking pass consumed nothing, the whole queue is cleared so stale events cannot
 * satisfy later steps.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.TweenWrap;

namespace Assets.Scripts.Tutor
{
    public class TutorEventBuffer
    {
        /// <summary>
        /// Starting slot count. AddEvent doubles it whenever every slot is occupied.
        /// </summary>
        private const int _const_InitialCapacity = 0x40;

        /// <summary>
        /// Slots always hold EventRecord objects that are overwritten in place, so adding an event
        /// allocates nothing unless the buffer grows.
        /// </summary>
        private EventRecord[] _array;

        /// <summary>
        /// _head is the slot of the oldest event and _tail is the slot the next event goes into.
        /// _head equals _tail both when the buffer is empty and when it is full, so _size tells the
        /// two apart.
        /// </summary>
        private int _head;
        private int _tail;
        private int _size;


        #region Cycle buffer

        public TutorEventBuffer()
        {
            _array = new EventRecord[_const_InitialCapacity];
            CreateEmptyRecords(_array, 0, _array.Length - 1);
            _size = 0;
            _head = 0;
            _tail = 0;
        }

        public int Count { get { return _size; } }

        /// <summary>
        /// Index 0 is the oldest event, and the index wraps past the array end. There is no range
        /// check, so callers compare against Count first.
        /// </summary>
        public EventRecord this[int i] { get { return _array[(_head + i) % _array.Length]; } }

        public void AddEvent(TutorEventTypes eventType, string eventName, Marker marker, BaseEventData eventData)
        {
            // Growing before the write keeps _tail from landing on the oldest live record.
            if (_size == _array.Length) {
                SetCapacity(_array.Length * 2);
            }

            // The existing record object is reused, so any reference a caller kept to this slot
            // now sees the new event's fields.
            EventRecord recordToRewrite = _array[_tail];
            _tail = (_tail + 1) % _array.Length;
            _size++;

            recordToRewrite.EventType = eventType;
            recordToRewrite.EventName = eventName;
            recordToRewrite.Marker = marker;
            recordToRewrite.BaseEventData = eventData;
        }

        /// <summary>
        /// Drops up to count of the oldest events and resets their records in place. A count larger
        /// than Count clears everything, and zero or a negative count clears nothing. Records
        /// handed out earlier by the indexer are these same objects, so they read as Undefined
        /// afterward.
        /// </summary>
        public void ClearHead(int count)
        {
            int removedSize = 0;

            for (int i = 0; i < count && i < _size; i++) {
                int index = (_head + i) % _array.Length;
                _array[index].Reset();
                removedSize++;
            }

            _size -= removedSize;
            _head = (_head + removedSize) % _array.Length;
        }

        /// <summary>
        /// Only called when the buffer is full, so _head equals _tail and the wrapped branch runs.
        /// Example with 64 slots and head 10: slots 10..63 move to 0..53, slots 0..9 move to
        /// 54..63, and new slots 64..127 get fresh records. Head then becomes 0 and tail 64.
        /// </summary>
        private void SetCapacity(int capacity)
        {
            EventRecord[] newArray = new EventRecord[capacity];

            if (_size > 0) {
                if (_head < _tail) {
                    Array.Copy(_array, _head, newArray, 0, _size);
                    CreateEmptyRecords(newArray, _size, newArray.Length - 1);
                } else {
                    Array.Copy(_array, _head, newArray, 0, _array.Length - _head);
                    Array.Copy(_array, 0, newArray, _array.Length - _head, _tail);
                    CreateEmptyRecords(newArray, _size, newArray.Length - 1);
                }
            }

            _array = newArray;
            _head = 0;
            _tail = _size;
        }

        /// <summary>
        /// Fills the inclusive range with new reset records so that no slot is ever null.
        /// </summary>
        private void CreateEmptyRecords(EventRecord[] array, int startIndex, int endIndex)
        {
            for (int i = startIndex; i <= endIndex; i++) {
                array[i] = new EventRecord();
                array[i].Reset();
            }
        }

        #endregion
    }

    public static class TutorEventManager
    {
        private static TutorEventBuffer _eventBuffer = new TutorEventBuffer();
        /// <summary>
        /// Set when a check consumes events, and read by EndEventChecking.
        /// </summary>
        private static bool _isAnyEventUsed;


        public static void Dispatch(TutorEventTypes eventType, Marker marker, BaseEventData eventData)
        {
            if (!Tutor.isTutorActive) {
                return;
            }

            // The event name comes from the marker's RegName, or is null when there is no marker.
            AddEvent(eventType, marker != null ? marker.RegName : null, marker, eventData);
        }

        public static void Dispatch(TutorEventTypes eventType, string eventName = null)
        {
            if (!Tutor.isTutorActive) {
                return;
            }

            AddEvent(eventType, eventName, null, null);
        }

        private static void AddEvent(TutorEventTypes eventType, string eventName, Marker marker, BaseEventData eventData)
        {
            _eventBuffer.AddEvent(eventType, eventName, marker, eventData);
        }


        /// <summary>
        /// Begin and End bracket a checking pass. If no VerifyEvents or UseEvent call in between
        /// consumed anything, End drops all queued events.
        /// </summary>
        public static void BeginEventChecking()
        {
            _isAnyEventUsed = false;
        }

        public static void EndEventChecking()
        {
            if (!_isAnyEventUsed) {
                _eventBuffer.ClearHead(_eventBuffer.Count);
            }
        }

        /// <summary>
        /// Walks events from the oldest, passing true as the second argument only for the oldest.
        /// An empty queue still calls the callback once with null and true, so checks not tied to
        /// an event can pass. On the first match, the matched event and all older ones are removed
        /// unless dontClearEvents is set; that option also leaves _isAnyEventUsed unchanged.
        /// Example: with A, B, C queued and B matching, A and B are removed and C becomes index 0.
        /// </summary>
        public static bool VerifyEvents(Func<EventRecord, bool, bool> eventVerificationMethod, bool dontClearEvents = false)
        {
            if (!Tutor.isTutorActive) {
                return false;
            }

            if (_eventBuffer.Count == 0) {
                if (eventVerificationMethod(null, true)) {
                    return true;
                }
            } else {
                for (int i = 0; i < _eventBuffer.Count; i++) {
                    EventRecord er = _eventBuffer[i];
                    bool headEvent = (i == 0);
                    bool passed = eventVerificationMethod(er, headEvent);

                    if (passed) {
                        if (!dontClearEvents) {
                            _eventBuffer.ClearHead(i + 1);
                            _isAnyEventUsed = true;
                        }
                        return true;
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// A null record never matches, even for Auto. Auto matches any record. TutorMaskClicked
        /// matches by type alone and ignores names. Other types need an equal type and name, and
        /// None never matches.
        /// </summary>
        public static bool VerifyEvent(EventRecord e, TutorEventTypes eventType, string eventName)
        {
            if (e == null) {
                return false;
            }

            if (eventType == TutorEventTypes.Auto) {
                return true;
            }

            if (eventType == TutorEventTypes.TutorMaskClicked && e.EventType == TutorEventTypes.TutorMaskClicked) {
                return true;
            }

            if (eventType != TutorEventTypes.None && eventType == e.EventType && eventName == e.EventName) {
                return true;
            }

            return false;
        }

        public static int eventCount { get { return _eventBuffer.Count; } }

        public static EventRecord GetEvent(int index)
        {
            if (index < 0 || index >= _eventBuffer.Count) {
                return null;
            }

            return _eventBuffer[index];
        }

        /// <summary>
        /// Consumes the event at index and every older one, like a VerifyEvents match. An
        /// out-of-range index does nothing.
        /// </summary>
        public static void UseEvent(int index)
        {
            if (index < 0 || index >= _eventBuffer.Count) {
                return;
            }

            _eventBuffer.ClearHead(index + 1);
            _isAnyEventUsed = true;
        }
    }


    /// <summary>
    /// Slot payload reused by the buffer. Reset marks it Undefined and nulls its references, so
    /// cleared slots keep no stale objects alive.
    /// </summary>
    public class EventRecord
    {
        public TutorEventTypes EventType;
        public string EventName;

        public Marker Marker;

        public BaseEventData BaseEventData; // can be any


        public void Reset()
        {
            EventType = TutorEventTypes.Undefined;
            EventName = null;
            Marker = null;
            BaseEventData = null;
        }
    }
}
