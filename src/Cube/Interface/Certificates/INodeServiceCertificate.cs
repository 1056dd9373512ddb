/*
 * Describes a node's service certificate as a level, raw certificate bytes and two timestamps, and
 * declares the ladder of service levels plus the delegates for routing entry validation and node
 * status events.
 */
using System;

namespace Cube.Interface.Certificates
{
    /* --------------------------------------------------------------------- */
    ///
    /// INodeServiceCertificate
    ///
    /// <summary>
    /// Represents the service certificate of a node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface INodeServiceCertificate
    {
        NodeServiceLevel ServiceLevel { get; }

        /// <summary>
        /// IssuedTime and ValidatedTime are separate values, so a certificate can carry an issue
        /// time with a different validation time.
        /// </summary>
        DateTime IssuedTime { get; }

        byte[] CertificateData { get; }

        DateTime ValidatedTime { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// NodeServiceLevel
    ///
    /// <summary>
    /// Specifies the service level of a node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum NodeServiceLevel
    {
        /// <summary>
        /// Levels climb by tier: storage in 90 to 100, routing at 120, consensus in 190 to 200.
        /// Within the storage and consensus tiers, Offline, Reset and Candidate sit just below the
        /// full member, e.g. CandidateConsensusMember 199 under ConsensusMember 200.
        /// </summary>
        Unregistered = 0,
        Registered = 10,
        NetworkVerify = 20,
        OfflineStorageMember = 90,
        ResetStorageMember = 91,
        CandidateStorageMember = 99,
        StorageMember = 100,
        RoutingMember = 120,
        OfflineConsensusMember = 190,
        ResetConsensusMember = 191,
        CandidateConsensusMember = 199,
        ConsensusMember = 200
    }

    /// <summary>
    /// Follows the sender and argument shape of standard .NET event handlers.
    /// </summary>
    public delegate void NodeRoutingEntryValidationHandler(object sender, NodeRoutingEntryValidationEvent args);

    public delegate void NodeStatusEventHandler(object sender, NodeStatusEventHandlerEventArgs e);
}
