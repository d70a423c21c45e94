/*
 * Relays Unity's per-frame, fixed-step and application lifecycle callbacks from one scene
 * component into static event streams, so any code can subscribe without holding a reference to
 * the component. Update also derives a whole-second tick from real time since startup.
 */
using UnityEngine;
using ZergRush;
using Assets.Scripts.Network;

namespace Assets.Scripts.Shared.EventRaiser
{
    public class ApplicationEvents : MonoBehaviour
    {
        public static EventStream applicationFocused = new EventStream();
        public static EventStream applicationPaused = new EventStream();
        public static EventStream applicationQuit = new EventStream();
        public static EventStream update = new EventStream();
        public static EventStream lateUpdate = new EventStream();
        public static EventStream<int> secondsPassed = new EventStream<int>();
        public static EventStream fixedUpdate = new EventStream();
        public static EventStream<ServerStatus> connectionStatusChanged = new EventStream<ServerStatus>();

        /// <summary>
        /// Holds the whole seconds already reported and starts at 0, so the first check past one
        /// second reports all seconds since startup; a first check at 2.7 s sends 2.
        /// </summary>
        private int lastSeconds;

        void Update()
        {
            update.Send();
            var currentSeconds = (int)Time.realtimeSinceStartup;
            if (lastSeconds < currentSeconds)
            {
                secondsPassed.Send(currentSeconds - lastSeconds);
                lastSeconds = currentSeconds;
            }
        }

        void LateUpdate()
        {
            lateUpdate.Send();
        }

        void FixedUpdate()
        {
            fixedUpdate.Send();
        }

        void OnApplicationQuit()
        {
            applicationQuit.Send();
        }

        void OnApplicationFocus(bool isFocused)
        {
            if (isFocused)
                applicationFocused.Send();
        }

        /// <summary>
        /// Only pausing raises applicationPaused, but analytics records both pause and resume
        /// through the flag.
        /// </summary>
        void OnApplicationPause(bool isPaused)
        {
            if (isPaused)
                applicationPaused.Send();

            GameCore.Instance.Analytics.LogSessionPause(isPaused);
        }
    }
}
