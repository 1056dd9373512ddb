namespace Cube.Diagnostics
{
    /// <summary>
    /// Root flag of the consensus protocol group. The "subflag" relation in the comments below is
    /// documented only: those classes do not inherit from this one.
    /// </summary>
    public class CubeConsensusProtocolTraceFlag { }

    /// <summary>
    /// Trace flag for incoming insert requests at the master node.  Subflag of
    /// <see cref="CubeConsensusProtocolTraceFlag"/>.
    /// </summary>
    public class CubeConsensusInsertTraceFlag { }

    /// <summary>
    /// Trace flag for incoming protocol communication operations at the master node.  See
    /// <see cref="ConsensusProtocolForwardTraceFlag"/> for the counterpart at the follower
    /// nodes.  Subflag of <see cref="CubeConsensusProtocolTraceFlag"/>.
    /// </summary>
    public class ConsensusProtocolReceiveTraceFlag { }

    /// <summary>
    /// Trace flag for outgoing protocol communication operations at the master node.  See
    /// <see cref="ConsensusProtocolReceiveTraceFlag"/> for the counterpart at the follower
    /// nodes.  Subflag of <see cref="CubeConsensusProtocolTraceFlag"/>.
    /// </summary>
    public class ConsensusProtocolForwardTraceFlag { }

    /// <summary>
    /// Trace flag for transmission errors during the forwarding of a consensus communication
    /// message.  Subflag of <see cref="CubeConsensusProtocolTraceFlag"/>.
    /// </summary>
    public class ConsensusTransmissionErrorTraceFlag { }

    /// <summary>
    /// Like the other empty classes here, the type itself is the switch. It holds no state.
    /// </summary>
    public class ConsensusProtocolEventsTraceFlag { }

    /// <summary>
    /// Provides extended traces of achieved stable distributions etc.
    /// </summary>
    public class ConsensusProtocolStateTraceFlag { }

    public class ConsensusProtocolIOTraceFlag { }

    public class ConsensusProtocolCycleTraceFlag { }

    public class ConsensusProtocolWarningsTraceFlag { }

    /// <summary>
    /// Base of the master flags below. The existing, created and with-defect subflags inherit from
    /// it.
    /// </summary>
    public class ConsensusProtocolMasterTraceFlag { }

    /// <summary>
    /// Subflag of <see cref="ConsensusProtocolMasterTraceFlag"/>, traces the case where a master
    /// node already exists.
    /// </summary>
    public class ConsensusProtocolMasterExistingTraceFlag : ConsensusProtocolMasterTraceFlag {}

    /// <summary>
    /// Subflag of <see cref="ConsensusProtocolMasterTraceFlag"/>, traces the case where a master
    /// node needs to be created.
    /// </summary>
    public class ConsensusProtocolMasterCreatedTraceFlag : ConsensusProtocolMasterTraceFlag { }

    /// <summary>
    /// Subflag of <see cref="ConsensusProtocolMasterTraceFlag"/>, traces the case where a master
    /// node is being created from a node that has experienced defects.
    /// </summary>
    public class ConsensusProtocolMasterWithDefectTraceFlag : ConsensusProtocolMasterTraceFlag { }

    /// <summary>
    /// Stand-alone flag with no base class, so it is not one of the master subflags.
    /// </summary>
    public class ConsensusProtocolAttachmentsTraceFlag { }

    /// <summary>
    /// Base of every ConsensusNode flag that derives from it. Adding a new node subflag means
    /// inheriting from this class.
    /// </summary>
    public class ConsensusNodeTraceFlag { }

    public class ConsensusNodeEventsTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeStateTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeCertificatesTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeCertificateValidationTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeCertificatesVerboseTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeDiscoveryTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeDiscoveryStateTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeQualityTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeRoutingTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeRoutingReportTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeDispositionTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeVerboseTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeMarkTraceFlag : ConsensusNodeTraceFlag { }

    /// <summary>
    /// Derives from ConsensusNodeTraceFlag, not from ConsensusNodeMarkTraceFlag, despite the name.
    /// </summary>
    public class ConsensusNodeMarkWithFailedNodesTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeUnloadTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeSearchTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeDefectTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeCheckTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeSynchronizationTraceFlag : ConsensusNodeTraceFlag { }

    public class ConsensusNodeSufficienceTraceFlag : ConsensusNodeTraceFlag { }

    /// <summary>
    /// Traces assessments of the nodes declared bad by other nodes.
    /// Subflag of <see cref="ConsensusNodeTraceFlag"/>.
    /// </summary>
    public class ConsensusNodeBadNodesTraceFlag : ConsensusNodeTraceFlag { }

    /// <summary>
    /// Forces the consensus protocol layer to import all defect nodes and failure reports as
    /// though they have been received from the primary node.
    /// </summary>
    public class ConsensusNodeForceSecondaryImportTraceFlag { }

    /// <summary>
    /// Stand-alone flag. It belongs to no inheritance group.
    /// </summary>
    public class ConsensusLocalStateTraceFlag { }

    /// <summary>
    /// Suppresses the automated connection to other nodes.
    /// </summary>
    public class ConsensusNodeDisableAutoConnectFlag { }
}
