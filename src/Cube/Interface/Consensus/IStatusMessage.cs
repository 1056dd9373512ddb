using Common;
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Cube.Interface.Certificates;

namespace Cube.Interface.Consensus
{
    /* ----------------------------------------------------------------- */
    ///
    /// StatusIndication
    ///
    /// <summary>
    /// Defines flags that represent the status intention for the
    /// status message.
    /// </summary>
    ///
    /* ----------------------------------------------------------------- */
    public enum StatusIndication
    {
        /// <summary>
        /// Bit flags. Zero means an ordinary status report.
        /// </summary>
        Default = 0,
        DiscoverResponse = 0x0001
    }

    /* ----------------------------------------------------------------- */
    ///
    /// IStatusMessage
    /// 
    /// <summary>
    /// Provides properties and methods that relate to the message
    /// that transmits the status of the node.
    /// </summary>
    ///
    /* ----------------------------------------------------------------- */
    public interface IStatusMessage: IMessage, IAnnotationContainer, IMessageWithRouting {
        /// <summary>
        /// The node's disposition, its quota and the endpoints through which it can be reached.
        /// </summary>
        Network.NodeDisposition Disposition { get; }

        string Contingent { get; }

        Cube.Interface.Quotas.NodeStorageQuota Quota { get; }

        StatusIndication Indication { get; }

        CommunicationEndPoint[] EndPoints { get; }

        int NumberOfConsensusNodes { get; }

        /// <summary>
        /// A configuration version that can be compared between nodes.
        /// </summary>
        long ConfigurationVersion { get; }

        /// <summary>
        /// Certificates of other nodes carried along in the status message.
        /// </summary>
        NodeCertificateData[] OtherCertificates { get; }
    }
}
