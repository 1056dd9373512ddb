using System;


using Security;


using Common;
using Common.Xml;

using Communication.Interfaces;


using QUASADEX;
using QUASADEX.Commands;

using QUASADEX.Commands.Cube.Results;
using QUASADEX.Commands.Cube.Specifiers;

using QUASADEX.Commands.Identifiers;
using Cube.Interface;
using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Base adapter for arbitrary commmunication
    /// </summary>
    [ObjectFactory]
    public interface ICubeNetworkAdapter : IObjectWithAccessControl, IHandleObjectWithLabel, ICubeNetworkComponent
    {
        #region Members
        /// <summary>
        /// Underlying security principal if specified
        /// by the state or constructor
        /// </summary>
        ISecurityPrincipal Owner { get; }

        /// <summary>
        /// Settable switch for end point transvalidation on this adapter.
        /// </summary>
        bool DisableEndPointTransvalidation { get; set; }

        NetworkEndPointDescriptor EndPoint { get; }

        /// <summary>
        /// Populated from an underlying service
        /// </summary>
        NetworkEndPointDescriptor PublicEndPoint { get; }

        bool IsMuted { get; }

        bool IsReady { get; }

        INetworkIdentity Identity { get; }

        int ActiveChannelCount { get; }

        int AdapterNumber { get; }

        ICubeNetworkManager Manager { get; }

        bool SupportTCP { get; set; }

        bool SupportUDP { get; set; }

        bool EnableDiscoveryForwarding { get; set; }

        /// <summary>
        /// Raised when adapter state or its channels change.
        /// </summary>
        event EventHandler StateChanged;

        event EventHandler ChannelChanged;

        void SetManagementCredential(ICredentialObject credential);

        void Start();

        void Stop();

        /// <summary>
        /// With wait true, the default, the call is meant to wait for the connection.
        /// </summary>
        void
        Connect(object destination, ServiceEndPointOrigin origin = ServiceEndPointOrigin.Unspecified, bool wait = true);

        void Send(object message);

        /// <summary>
        /// Inject a service by name
        /// </summary>
        /// <param name="service"></param>
        /// <param name="remove"></param>
        void Expose(object service, bool remove = false);

        /// <summary>
        /// Instantly mutes or unmutes the adapter
        /// </summary>
        /// <param name="enable"></param>
        void Mute(bool enable);

        /// <summary>
        /// Triggers update of address from given URI
        ///
        /// Throws an exception not improperly set
        /// </summary>
        void
        SetContingent(
            string contingent,
            IReadOnlyPublicationRecord cm);

        CubeRoutingSummaryResult GetRoutingSummary();

        CubeRemoteAdapterCollection GetRemoteAdapterSummary();

        /// <summary>
        /// Route status and upgrades are keyed by the logical address bytes.
        /// </summary>
        CubeRoutingEntryStatus GetRouteStatus(byte[] lna);

        void UpgradeRoute(byte[] lna);

        #endregion
    }
}
