namespace LorbeRen
{
    /// <summary>
    /// Base of the FX controllers that their owner creates with new and updates itself (material,
    /// rotation, scale): the initialization and play state that the controllers set and read.
    /// </summary>
    [System.Serializable]
    public class PlayableBase : IInitializable
    {
        public bool isInitialized { get; protected set; }

        public bool isError { get; set; }

        public bool isReady => isInitialized && !isError;

        public bool isPlaying { get; protected set; }

        public string logObjectName => GetType().Name;

        public bool logEnableVerbose => false;

        /// <summary>
        /// Clears the error; with nothing else to set up the controller is then initialized.
        /// </summary>
        public virtual bool Initialize()
        {
            isError = false;
            isInitialized = true;
            return true;
        }
    }
}
