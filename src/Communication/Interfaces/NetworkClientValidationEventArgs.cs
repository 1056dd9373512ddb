namespace Communication.Interfaces
{
    using System;
    using System.Runtime.Remoting.Messaging;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Handlers may set args.CancelConnection to refuse the connection.
    /// </summary>
    public delegate void NetworkClientValidationEventHandler(object sender, NetworkClientValidationEventArgs args);

    /// <summary>
    /// Arguments of an event raised to validate an incoming network connection for a server instance
    /// </summary>
    public class NetworkClientValidationEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies the endpoint of the remote client making the connection.  If this is null, it
        /// may not be possible to validate the client based on network identity.
        /// </summary>
        public readonly EndPoint RemoteEndPoint;

        /// <summary>
        /// Identifies the local network endpoint accepting the incoming connection
        /// </summary>
        public readonly EndPoint LocalEndPoint;

        /// <summary>
        /// A filter agent may return here to refuse the connection (as an exception object)
        /// </summary>
        public Exception CancelConnection;

        /// <summary>
        /// With this constructor both endpoints stay null, so a handler cannot validate by network
        /// identity.
        /// </summary>
        public NetworkClientValidationEventArgs()
        {
        }

        /// <summary>
        /// The endpoints are captured once, when the arguments are built; client and client.Client
        /// must not be null.
        /// </summary>
        public NetworkClientValidationEventArgs(TcpClient client)
        {
            RemoteEndPoint = client.Client.RemoteEndPoint;
            LocalEndPoint = client.Client.LocalEndPoint;
        }
    }
}
