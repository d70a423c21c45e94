using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Client for opening, reading, writing and deleting saved games.
    /// </summary>
    public interface ISavedGameClient
    {
        /// <summary>
        /// Opens a saved game with the specified filename. If there is a conflict opening the saved game
        /// it will be resolved according to the strategy specified by the caller. If requestMetadata
        /// is true, then metadata will be returned in the call back.
        /// If a saved game with this filename does not exist, and the source is ReadCacheOrNetwork, one
        /// will be created.
        /// </summary>
        /// <param name="filename">Filename of the SavedGame to open. Cannot be empty or null.</param>
        /// <param name="source">Data source.</param>
        /// <param name="resolutionStrategy">Resolution strategy.</param>
        /// <param name="callback">Callback for success or failure.</param>
        void OpenWithAutomaticConflictResolution(string filename,
                                                 DataSource source,
                                                 ConflictResolutionStrategy resolutionStrategy,
                                                 Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Opens a saved game with the specified filename. If the saved game is in
        /// conflict, the specified callback will be invoked to let the client resolve the conflict.
        /// If requestMetadata is true, then metadata will be returned in the callback.
        /// If a saved game with this filename does not exist, and the source is ReadCacheOrNetwork, one
        /// will be created.
        /// </summary>
        /// <param name="filename">Filename of the SavedGame to open.</param>
        /// <param name="source">Data source.</param>
        /// <param name="prefetchDataOnConflict">If set to <c>true</c> prefetch data on conflict.</param>
        /// <param name="conflictCallback">Conflict callback.</param>
        /// <param name="completedCallback">Completed callback.</param>
        void OpenWithManualConflictResolution (string filename,
                                               DataSource source,
                                               bool prefetchDataOnConflict,
                                               ConflictCallback conflictCallback,
                                               Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        /// <summary>
        /// Reads  the binary data for the specified save game. This method takes an
        /// ISavedGameData that contains the result of a call to FetchAllAsync or OpenAsync.
        /// It does not require a call to OpenAsync to obtain a reference to binary data,
        /// it is just given to the client for convenience if the client had already called
        /// OpenAsync.
        /// </summary>
        /// <returns>The binary data.</returns>
        /// <param name="metadata">Metadata (usually from the results of a call to FetchAllAsync or OpenAsync).</param>
        /// <param name="completedCallback">Completed callback.</param>
        void ReadBinaryData(ISavedGameMetadata metadata,
                            Action<SavedGameRequestStatus, byte[]> completedCallback);

        /// <summary>
        /// Show the platform specific saved game UI for selecting a saved game.
        /// Returns: Success with a Game or Null if UserCanceled or UiBusy otherwise
        /// </summary>
        ///
        /// <param name="uiTitle">Title shown on the top bar of the saved game selection UI.</param>
        /// <param name="maxDisplayedSavedGames">Max num of saved games to display in the UI.</param>
        /// <param name="showCreateSaveUI">If set to <c>true</c> show create a new save game button.</param>
        /// <param name="showDeleteSaveUI">If set to <c>true</c> show delete a save game button.</param>
        /// <param name="callback">Callback describing the selected game etc.</param>
        void ShowSelectSavedGameUI(string uiTitle,
                                   uint maxDisplayedSavedGames,
                                   bool showCreateSaveUI,
                                   bool showDeleteSaveUI,
                                   Action<SelectUIStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Writes the saved game to persistence. The server may or may not resolve
        /// conflicts while committing the data, and the returned ISavedGame state will
        /// be the most up-to-date.
        /// </summary>
        /// <param name="metadata">Metadata for the SavedGame to commit.</param>
        /// <param name="updateForMetadata">Update the method will apply to the metadata before writing.</param>
        ///        Will be played ontop of the existing metadata, so only things to change need to be specified.
        /// <param name="updatedBinaryData">New value for the binary blob.</param>
        /// <param name="callback">Callback to report on the write.</param>
        void CommitUpdate(ISavedGameMetadata metadata,
                          SavedGameMetadataUpdate updateForMetadata,
                          byte[] updatedBinaryData,
                          Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Tries to fetch all the saved games for the currently logged-in user. This may be SLOW.
        /// The caller should specify a request deadline - after this deadline passes if the cache has
        /// emtpy or stale data (or no data at all) the call will return. Note that this is different from
        /// the timeout, which indicates that requests to the server failed.
        /// </summary>
        /// <param name="source">Where to get the data from. (cache/server).</param>
        /// <param name="callback">Callback for results.</param>
        void FetchAllSavedGames(DataSource source,
                                Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

        /// <summary>
        /// Delete the saved game associated with the specified metadata.
        /// This method is not implemented for iOS.
        /// </summary>
        /// <param name="metadata">Metadata for the game to be deleted.</param>
        void Delete(ISavedGameMetadata metadata);
    }
}
