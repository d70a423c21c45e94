/*
 * After Play, adds frame time until _delay is reached, then sends _message to the tutor once. An
 * empty message means nothing is ever sent.
 */
using UnityEngine;


namespace Assets.Scripts.Tutor.Addons {
    /// <summary>
    /// This is the timer converter between player actions and Tutor messages
    /// </summary>
    public class TutorCustomMessageTimer : MonoBehaviour {
        [SerializeField] private float _delay;
        [SerializeField] private string _message;

        private float _currentTime;
        private bool _messageSended;
        private bool _canPlay;

        private void Update() {
            if (!_canPlay || _messageSended || string.IsNullOrEmpty(_message))
                return;

            if (_currentTime < _delay)
                _currentTime += Time.deltaTime;
            else {
                Tutor.instance.SendTutorCustomMessage(_message);
                _messageSended = true;
            }
        }

        public void Play() {
            _canPlay = true;
        }

        /// <summary>
        /// Re-arms the timer and also stops it, so Play must be called again before the message can
        /// be sent anew.
        /// </summary>
        public void Reset() {
            _messageSended = false;
            _canPlay = false;
            _currentTime = 0;
        }
    }
}
