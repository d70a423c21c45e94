/*
 * Makes labels take turns: each one is created from a prefab under the given parent and queued.
 * Only the label at the head is shown, and its Closed event removes it and starts the next one. An
 * immediate message clears the queue first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI_new.Labels
{
    public class LabelController
    {
        private GameObject _parent;

        private Queue<Label> _labels = new Queue<Label>();

        public LabelController(GameObject parent)
        {
            this._parent = parent;
        }

        public void Show(MessageConsts message, bool isImmediate = false, uint delay = 1)
        {
            GameObject sub = Object.Instantiate(Resources.Load("Prefabs/UI_new/Label/Label", typeof(GameObject)), _parent.transform, false) as GameObject;
            var label = sub.GetComponent<Label>();
            label.Init(message,delay);
            if (isImmediate)
            {
                // Each removed label is unsubscribed before it is destroyed, so it can no longer
                // call OnClosed and dequeue an entry that is not its own.
                foreach (var delItem in _labels)
                {
                    delItem.Closed -= OnClosed;
                    Object.Destroy(delItem.gameObject);
                }
                _labels.Clear();
                Enqueue(label);
            }
            else
            {
                Enqueue(label);
            }
        }

        private void Enqueue(Label label)
        {
            label.Closed += OnClosed;
            _labels.Enqueue(label);
            // A count of 1 means the queue was empty, so the new label shows at once. Otherwise it
            // waits until the labels ahead of it have closed.
            if (_labels.Count == 1)
            {
                label.Show();
            }
        }

        private void OnClosed()
        {
            // Only the head is ever shown, so the label that just closed is always the one removed
            // here.
            _labels.Dequeue();
            if (_labels.Count != 0)
            {
                Label label = _labels.Peek();
                label.Show();
            }
        }
    }
}
