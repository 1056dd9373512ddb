namespace BRIVOTEC.Network.Sockets.Abstract
{
    /// <summary>
    /// Defines a protocol for coordinating communication for buffers over an inbound connection.
    /// </summary>
	internal interface IChannelContext
    {
        /// <summary>
        /// Return the network adapter associated to the channel.
        /// </summary>
        INetworkAdapter? Adapter {
            // Null when the channel has no adapter attached.
            get;
        }
        /// <summary>
        /// Called when data is available in the provided buffer.
        /// </summary>
        void OnBufferAvailable(IncomingLogicalChannel channel);
        /// <summary>
        /// Called when a buffer is available to hold outgoing data.
        /// </summary>
        void OnDataAvailable(OutgoingLogicalChannel channel);
	}
}
