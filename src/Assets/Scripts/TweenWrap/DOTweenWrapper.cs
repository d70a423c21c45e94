/*
 * Groups a list of TweenData entries and forwards play, stop, rewind, complete and completion
 * queries to each entry that is not null, passing itself where an entry is created, played or
 * measured. Durations are combined as a maximum, since the entries run side by side, and
 * IsComplete holds only when every entry is complete. In play mode, enabling the component starts
 * playback when AutoPlay is set, and disabling it stops playback without rewinding. Static helpers
 * hand out increasing ids and log errors tagged with the class name.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.TweenWrap
{
    public class DOTweenWrapper : MonoBehaviour
    {
        /// <summary>
        /// The counter is incremented before it is returned, so the first id is one above the
        /// starting value.
        /// </summary>
        private static uint _idCounter = 0xC0FFEE;

        public float DefaultDuration = 1;
        public UpdateType UpdateType = UpdateType.Late;
        [Tooltip("Independent tweens ignore Unity's Time.timeScale")]
        public bool Independent = true;
        public float TimeScale = 1;
        public bool AutoKill = true;
        [Space(8)]
        public List<TweenData> TweenList = new List<TweenData>();

        [Tooltip("Start playing on enable in runtime. In play mode use [Play][Stop][Rewind] buttons.")]
        public bool AutoPlay;   // scenario play mode
        public float DefaultDelay;
        public bool Snapping;

        private bool _hasSavedInitialValues;


        /// <summary>
        /// Null slots are skipped so one empty slot does not stop the rest of the list.
        /// </summary>
        public void Play()
        {
            bool dontKill = false;


            foreach (var data in TweenList)
            {
                // unexpectedly null-reference problem (user error)
                if (data != null) data.CreateAndPlay(this, dontKill);
                _hasSavedInitialValues = true; // don't read initial values in another calls
            }
        }


        /// <summary>
        /// The complete flag is passed to each entry; TutorStepState.Finish calls this with true.
        /// </summary>
        public void Stop(bool complete = false)
        {
            bool dontKill = false;

            foreach (var data in TweenList)
            {
                if (data != null) data.Stop(complete, dontKill);
            }
        }


        /// <summary>
        /// You have to call Play() again to play tween.
        /// </summary>
        public void Rewind()
        {
            foreach (var data in TweenList)
            {
                if (data != null) data.Rewind();
            }
        }


        /// <summary>
        /// Asks each entry to drop its saved value and clears the flag that Play sets.
        /// </summary>
        public void ForgetInitialValues()
        {
            foreach (var data in TweenList)
            {
                if (data != null) data.ForgetSavedValue();
            }
            _hasSavedInitialValues = false;
        }


        public void Complete()
        {
            foreach (var data in TweenList)
            {
                if (data != null) data.Complete();
            }
        }


        /// <summary>
        /// An empty or all-null list counts as complete, so a TutorStepState using it finishes at
        /// once.
        /// </summary>
        public bool IsComplete(bool ignoreInfiniteLoops)
        {
            foreach (var data in TweenList)
            {
                if (data != null && !data.IsComplete(ignoreInfiniteLoops)) return false;
            }
            return true;
        }


        /// <summary>
        /// For example, entries of 1.5 s and 2 s give 2, not 3.5; an empty list gives 0.
        /// </summary>
        public float GetApproximateDuration(bool includeLoops)
        {
            var duration = 0f;
            foreach (var data in TweenList)
            {
                if (data == null) continue;

                var d = data.GetApproximateDuration(this, includeLoops);
                // simulate asynchronous tweens
                duration = Mathf.Max(d, duration);
            }
            return duration;
        }


        /// <summary>
        /// This counter is separate from the one in MarkerRegistry.
        /// </summary>
        public static uint CreateId() => ++_idCounter;


        /// <summary>
        /// Returns false so a failing bool method can return the call's result directly.
        /// </summary>
        public static bool Error(string msg)
        {
            Debug.LogError($"{typeof(DOTweenWrapper).Name}: {msg}");
            return false;
        }


        // =================================================================================================================
        private void OnEnable()
        {
            // Outside play mode nothing auto-plays.
            if (Application.isPlaying && AutoPlay) Play();
        }

        private void OnDisable()
        {
            // Stops without completing, leaving the tweens where they are.
            Stop();
            // but don't rewind! Rewind should be called only after stopping (audio).
        }
    }
}
