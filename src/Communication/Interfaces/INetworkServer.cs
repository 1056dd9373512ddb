namespace Communication.Interfaces
{
    using System.Net;

    /// <summary>
    /// The advertised EndPoint may differ from the socket that is actually bound.
    /// </summary>
    public interface INetworkServer
    {
        /// <summary>
        /// The published network endpoint of the server
        /// </summary>
        /// <remarks>
        /// This should be the endpoint (presumably an IPv4 address and a physical port) specified to Clients of 
        /// the current instance of the server as the virtual address at which they should consider the are talking to the server.
        /// </remarks>
        EndPoint EndPoint { get; }

        /// <summary>
        /// Defines an event that should be raised when a client requests connection to the server
        /// </summary>
        event NetworkClientValidationEventHandler AcceptClient;
    }
}
