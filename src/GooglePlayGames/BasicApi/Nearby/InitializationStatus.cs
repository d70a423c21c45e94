using System;

namespace GooglePlayGames.BasicApi.Nearby
{

    /// <summary>
    /// Status codes for the initialization process
    /// </summary>
    public enum InitializationStatus
    {
        /// <summary>
        /// Success - no error.
        /// </summary>
        Success,

        /// <summary>
        /// Version update required.
        /// </summary>
        VersionUpdateRequired,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError
    }
}
