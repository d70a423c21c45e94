namespace GooglePlayGames.BasicApi.SavedGame
{

    /// <summary>
    /// Conflict Resolution Strategy. This value is used when a conflict is detected
    /// while opening a saved game. If a conflict cannot be automatically resolved,
    /// UiAuthorizationRequired is returned. Once the UI has been shown it is expected
    /// that the user will resolve the conflict and the client is expected to re-invoke
    /// the OpenAsync method with a non-custom value to handle the conflict. If on retry
    /// the conflict still cannot be resolved, the UiAuthorizationRequired value will be returned.
    /// </summary>
    public enum ConflictResolutionStrategy
    {
        /// <summary>
        /// Values 0 to 5 are explicit; UseLongestPlaytime is 0, so an unset strategy means
        /// UseLongestPlaytime.
        /// </summary>
        UseLongestPlaytime = 0,
        UseOriginal = 1,
        UseUnmerged = 2,
        UseManual = 3,
        UseLastKnownGood = 4,
        UseMostRecentlySaved = 5,
    }
}
