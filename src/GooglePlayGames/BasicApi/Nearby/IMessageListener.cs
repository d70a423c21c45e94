namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface to be implemented for the client to get a hint about endpoints disconnecting
    /// or connecting.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// Callback invoked when a message arrives from the remote endpoint.
        /// </summary>
        /// <param name="remoteEndpointId">Remote endpoint that has sent this message.</param>
        /// <param name="data">The payload.</param>
		/// <param name="isReliableMessage">If the message is sent reliably or not.</param>
        void OnMessageReceived(string remoteEndpointId, byte[] data,
			bool isReliableMessage);

        /// <summary>
        /// Callback invoked when a remote endpoint disconnects from the channel.
        /// </summary>
        /// <param name="remoteEndpointId">Remote endpoint id that has disconnected.</param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
