namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Data source for retrieving data related to a player.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// ReadCacheOrNetwork is implicitly 0, making it the default value.
        /// </summary>
        ReadCacheOrNetwork,
        ReadNetworkOnly,
    }
}
