using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Base of the pooled components that play on their own clock (spawned objects, the
    /// deployment timer): initialization, play state, the pool index and the local time.
    /// </summary>
    public class PlayableBehaviour : MonoBehaviour, IPlayable
    {
        public bool isInitialized { get; protected set; }

        public bool isError { get; set; }

        public bool isReady => isInitialized && !isError;

        public bool isPlaying { get; protected set; }

        public int ObjectPoolIndex { get; set; }

        public string logObjectName => name + ": " + GetType().Name;

        public bool logEnableVerbose => false;

        /// <summary>
        /// Local time in AATime units since Play; LastTime and DeltaTime are those of the last
        /// TimeUpdate.
        /// </summary>
        protected int Time;
        protected int LastTime;
        protected int DeltaTime;

        public virtual bool Initialize()
        {
            isError = false;
            isInitialized = true;
            return true;
        }

        /// <summary>
        /// Restarts the local clock from zero.
        /// </summary>
        public virtual bool Play()
        {
            if (!isReady)
            {
                return LOG.RaiseError(this, "Not ready to Play().");
            }
            Time = LastTime = DeltaTime = 0;
            isPlaying = true;
            return true;
        }

        public virtual bool Stop()
        {
            isPlaying = false;
            return true;
        }

        public virtual bool ResetComponent()
        {
            Stop();
            Time = LastTime = DeltaTime = 0;
            return true;
        }

        protected void TimeUpdate(int deltaTime)
        {
            LastTime = Time;
            Time += deltaTime;
            DeltaTime = deltaTime;
        }
    }
}
