namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// A conflict resolver. Custom Conflict Resolvers should implement this interface,
    /// and the callback provided by ISavedGameClient.OpenAsync.
    /// Once the resolver has completed resolution of the conflict, it should call
    /// ResolveConflict with one of the versions provided, and call the callback.
    /// IConflictResolvers CANNOT call back in with metadata or data from another SavedGame.
    /// You should open a conflict resolver on the consistency token of the SavedGame in
    /// conflict.
    /// </summary>
    public interface IConflictResolver
    {
        /// <summary>
        /// Choose the metadata specified and resolve the conflict.
        /// No metadata changes will be applied, existing server values will be used.
        /// No data changes will be applied, existing server values will be used.
        /// </summary>
        /// <param name="chosenMetadata">The metadata to use.</param>
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);

        /// <summary>
        /// Resolver this conflict. No changes will be written to the  cloud until you call commit.
        /// The resolved metadata will be returned when the callback returns.
        /// </summary>
        /// <param name="chosenMetadata">The chosen metadata.</param>
        /// <param name="metadataUpdate">Update to the metadata.</param>
        /// <param name="updatedData">New data blob.</param>
        void ResolveConflict(ISavedGameMetadata chosenMetadata,
                             SavedGameMetadataUpdate metadataUpdate,
                             byte[] updatedData);
    }
}
