namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface to be implemented for the client to get a hint about endpoints found and
    /// lost (either as a result of calling startDiscovery, or startAdvertising) from the remote side.
    /// </summary>
    public interface IDiscoveryListener
    {
        /// <summary>
        /// Callback invoked when an endpoint is discovered.
        /// </summary>
        /// <param name="discoveredEndpoint">Discovered endpoint.</param>
        void OnEndpointFound(EndpointDetails discoveredEndpoint);

        /// <summary>
        /// Callback invoked when a previously discovered endpoint is lost.
        /// </summary>
        /// <param name="lostEndpointId">Lost endpoint id.</param>
        void OnEndpointLost(string lostEndpointId);
    }
}
