/*
 * After Play, adds frame time until _delay is reached, then invokes every configured UnityEvent in
 * order. Stop pauses the count without resetting it, so a later Play resumes from the elapsed
 * time.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Tutor.Addons {
    /// <summary>
    /// This is a timer for playing a series of action events
    /// </summary>
    public class TutorCustomEventTimer : MonoBehaviour {
        [SerializeField] private float _delay;
        [SerializeField] private UnityEvent[] _events;

        private float _currentTime;
        private bool _messageSended;
        private bool _canPlay;

        private void Update() {
            if (!_canPlay || _messageSended || _events.Length == 0)
                return;
            if (_currentTime < _delay)
                _currentTime += Time.deltaTime;
            else {
                foreach (var evt in _events) {
                    evt.Invoke();
                }
                // This flag is never cleared, so the events fire at most once per component.
                _messageSended = true;
            }
        }

        public void Play() {
            _canPlay = true;
        }

        public void Stop() {
            _canPlay = false;
        }
    }
}
