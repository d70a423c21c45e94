namespace GooglePlayGames.BasicApi.SavedGame
{

    /// <summary>
    /// Status values for the select UI.
    /// </summary>
    public enum SelectUIStatus
    {
        /// <summary>
        /// A saved game was selected or created.
        /// </summary>
        SavedGameSelected = 1,

        /// <summary>
        /// User exited the UI.
        /// </summary>
        UserClosedUI = 2,

        /// <summary>
        /// Something went wrong.
        /// </summary>
        InternalError = -1,

        /// <summary>
        /// The request timed out.
        /// </summary>
        TimeoutError = -2,

        /// <summary>
        /// The user was not authenticated.
        /// </summary>
        AuthenticationError = -3,

        /// <summary>
        /// Invalid input was specified.
        /// </summary>
        BadInputError = -4,
    }
}
