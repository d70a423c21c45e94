namespace GooglePlayGames.BasicApi.SavedGame
{

    /// <summary>
    /// Status for requests. Note Conflict is not returned in this flow, instead if a conflict
    /// cannot be automatically resolved, the user is expected to provide a resolver.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        /// <summary>
        /// This request was successful.
        /// </summary>
        Success = 1,

        /// <summary>
        /// The request timed out.
        /// </summary>
        TimeoutError = -1,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError = -2,

        /// <summary>
        /// User isn't authenticated.
        /// </summary>
        AuthenticationError = -3,

        /// <summary>
        /// Someone called an API method without valid input.
        /// </summary>
        BadInputError = -4,
    }
}
