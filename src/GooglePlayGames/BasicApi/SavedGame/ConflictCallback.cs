namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Custom Conflict Resolvers should use this delegate as
    /// the callback, which should be called after the conflict
    /// is resolved. The best effort will be made to persist those changes
    /// but in rare circumstances, the changes may not be 
    /// saved on the server.
    /// </summary>
    /// <param name="resolver">Resolver for this conflict</param>
    /// <param name="original">Original state of this SavedGame.</param>
    /// <param name="originalData">Original data blob.</param>
    /// <param name="unmerged">Unmerged state of the saved game.</param>
    /// <param name="unmergedData">Updated or unmerged data blob.</param>
    public delegate void ConflictCallback(
                                   IConflictResolver resolver,
                                   ISavedGameMetadata original,
                                   byte[] originalData,
                                   ISavedGameMetadata unmerged,
                                   byte[] unmergedData);
}
