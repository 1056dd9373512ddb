/*
 * Declares the contracts around a node's network adapter and REST handler, an exception that
 * carries an ErrorCode, and the client and manager sides of network notifications.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Common;
using Cube.Interface.Network;

namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// ICubePhysicalAdapter
    ///
    /// <summary>
    /// Defines a physical network adapter of a node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface ICubePhysicalAdapter : IAdapter, INetwork, IDisposable, IAdapterEvents, IAdapterMonitoring
    {
        /// <summary>
        /// Port and LocalAddress are settable, while LocalEndPoint, which pairs an address with a
        /// port, is read-only.
        /// </summary>
        int Port { get; set; }

        IPAddress LocalAddress { get; set; }

        IPEndPoint LocalEndPoint { get; }

        /// <summary>
        /// CommunicationEndPointComparer treats UDP endpoints as equal by address and port and URL
        /// endpoints by URL string.
        /// </summary>
        void AddEndPoints(IEnumerable<CommunicationEndPoint> ceps);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// ICubeRestHandler
    ///
    /// <summary>
    /// Defines a REST request handler.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    [ObjectFactory]
    public interface ICubeRestHandler
    {
        /// <summary>
        /// The global:: prefix is needed because inside Cube.Interface the name Security would
        /// resolve to the Cube.Interface.Security namespace.
        /// </summary>
        global::Security.ISecurityPrincipal ServerCredential { get; set; }

        IProvider Provider { get; set; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IExceptionWithErrorCode
    ///
    /// <summary>
    /// An exception that carries an error code.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IExceptionWithErrorCode
    {
        /// <summary>
        /// Lets handlers read a code from any exception that implements this interface. A code left
        /// unset reads as Unspecified, the first member of ErrorCode.
        /// </summary>
        ErrorCode Code { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// INetworkNotificationClient
    ///
    /// <summary>
    /// Client side of network notifications.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface INetworkNotificationClient
    {
        IEnumerable<Address> GetBrokerAddresses();
    }

    /* --------------------------------------------------------------------- */
    ///
    /// INetworkNotificationManager
    ///
    /// <summary>
    /// Manages subscriptions for network notifications.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface INetworkNotificationManager
    {
        /// <summary>
        /// Takes the receiving node together with the request and returns a response message.
        /// </summary>
        Messages.SubscribeResponse ReceiveSubscribe(IConsensusNode node, Messages.SubscribeRequest subscribe);
    }
}
