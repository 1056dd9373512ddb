using System;

namespace Communication.Interfaces
{
    /// <summary>
    /// Represents a communication level session that may be carried by any network protocol including TCP/IP, HTTP or SRTP
    /// </summary>
    /// <remarks>
    /// This interface is a generic representation of the capabilities of any session that can be brokered by an external host.  Its principle
    /// feature is that of having a client identifier (i.e. a physical address) and a session identifier, that can be used to associate (by the 
    /// host) a session with higher context (such as identity).
    /// </remarks>
    public interface INetworkSession : IServiceProvider
    {
        /// <summary>
        /// A GUID identifying the session (used to relate  state and identity back to a network session)
        /// </summary>
        byte[] SessionIdentifier { get; }

        /// <summary>
        /// Identifies this peer relative to the network protocol.   The result is always an <see cref="EndPoint"/>  for TCP/IP or UDP but might also
        /// be a true physical MAC address on other protocols such as UPnP or HrTP.
        /// </summary>
        /// <remarks>
        /// This property is exposed as a generalization to support other transports.  it may not be zero and its state will be defined by the
        /// network stack.   Notably, on a TCP peer, it will be the <see cref="EndPoint"/> of the session peer (network host).
        /// </remarks>
        
        object PhysicalAddress { get; }
    }
}
