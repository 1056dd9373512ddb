namespace Cube.Diagnostics
{
	//
	// Sub-trace flags of the Cube network component.  These flags warrant their
	// own include file, as they may be used widely throughout the network component,
	// and thus (negative) resource implications may be introduced by full inlining.
	//

	public class CubeNetworkTraceFlag { }

	/// <summary>
	/// The classes deriving from CubeNetworkTraceFlag form the network flag group. Those declared
	/// without a base class are independent of it.
	/// </summary>
	public class CubeNetworkVerboseTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNetworkWarningsTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNetworkConnectionErrorsTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNetworkTransmissionErrorsTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNodeTransmissionTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNetworkStatusTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNetworkMonitorTraceFlag : CubeNetworkTraceFlag { }

	/// <summary>
	/// Adapter flags derive from CubeAdapterTraceFlag, which itself derives from the network root.
	/// </summary>
	public class CubeAdapterTraceFlag : CubeNetworkTraceFlag { }

	public class CubeAdapterStateTraceFlag : CubeAdapterTraceFlag { }

	public class CubeAdapterEventsTraceFlag : CubeAdapterTraceFlag { }

	public class CubeAdapterVerboseTraceFlag : CubeAdapterTraceFlag { }

	public class CubeAdapterReferencesTraceFlag : CubeAdapterTraceFlag { }

	/// <summary>
	/// Disables the start of the listener thread in the adapter.
	/// </summary>
	public class CubeAdapterDisableListenerFlag { }

	/// <summary>
	/// Trace flag for important events.  These are predefined groups of lower-level event trace
	/// flags.  Currently this is used as an abstraction to select important events monitored by
	/// Helios, in particular when considering short heartbeat intervals (one second).
	///
	/// Events in this group:
	///
	///  1. Event counters on channels
	///  2. Protocol step counter on channels
	///  3. Submission counter on channels
	///  4. Statistics about routing table cache invalidation
	///
	/// More detailed events are traced separately, and the group flag may be disabled if the
	/// individual events are enabled.
	/// </summary>
	public class CubeAdapterImportantEventsTraceFlag : CubeAdapterTraceFlag { }

	/// <summary>
	/// Despite the Adapter prefix, this derives from CubeNetworkTraceFlag directly, not from
	/// CubeAdapterTraceFlag.
	/// </summary>
	public class CubeAdapterWaitedEventsTraceFlag : CubeNetworkTraceFlag { }

	/// <summary>
	/// Also derives from the network root, not from the adapter flag.
	/// </summary>
	public class CubeAdapterTaskSchedulerCustomTraceFlag : CubeNetworkTraceFlag { }

	/// <summary>
	/// From here, most flags have no base class and are not part of the network group.
	/// </summary>
	public class CubeNetworkMessageTraceFlag { }

	public class CubeNetworkMessageBroadcastTraceFlag { }

	public class CubeNetworkDiscoveryTraceFlag { }

	public class CubeNetworkSynchronizationTraceFlag { }

	public class CubeDiscoveryTraceFlag { }

	public class CubeDiscoveryIOTraceFlag { }

	public class CubeDiscoveryReplyAlwaysTraceFlag { }

	public class CubeNetworkServiceMessageTraceFlag { }

	public class CubeNetworkServicePromotionTraceFlag { }

	public class CubeNetworkDelayedMessagesTraceFlag { }

	public class CubeNetworkSearchTraceFlag { }

	public class CubeNetworkSegmentTraceFlag { }

	public class CubeNetworkRetransmissionTraceFlag { }

	public class CubeNetworkElementTraceFlag { }

	public class CubeNetworkEventsTraceFlag { }

	/// <summary>
	/// The channel flags below inherit through CubeNetworkChannelTraceFlag into the network group.
	/// </summary>
	public class CubeNetworkChannelTraceFlag : CubeNetworkTraceFlag { }

	public class CubeChannelTimersTraceFlag : CubeNetworkChannelTraceFlag { }

	public class CubeChannelWarningsTraceFlag : CubeNetworkChannelTraceFlag { }

	public class CubeChannelMonitorTraceFlag : CubeNetworkChannelTraceFlag { }

	/// <summary>
	/// Derives from the network root directly, not from the channel flag.
	/// </summary>
	public class CubeNetworkCertificatesTraceFlag : CubeNetworkTraceFlag { }

	public class CubeNetworkChannelEventsTraceFlag : CubeNetworkChannelTraceFlag { }

	public class CubeNetworkChannelStateTraceFlag : CubeNetworkChannelTraceFlag { }

	public class CubeNetworkChannelSummaryTraceFlag : CubeNetworkChannelTraceFlag { }

	public class CubeNetworkChannelStatusTraceFlag : CubeNetworkChannelTraceFlag { }

	/// <summary>
	/// Derives from the channel flag, so it belongs to the channel subgroup.
	/// </summary>
	public class CubeNetworkProtectionTraceFlag : CubeNetworkChannelTraceFlag { }

	public class CubeNetworkSecurityTraceFlag { }

	public class CubeNetworkAcquisitionTraceFlag { }

	public class CubeNetworkAuthenticationTraceFlag { }

	public class CubeNetworkAttachmentTransferTraceFlag { }

	public class CubeNetworkLinkTraceFlag { }

	public class CubeNetworkLinkStatusTraceFlag { }

	public class CubeNetworkIOTraceFlag { }

	public class CubeNetworkApplicationTraceFlag { }

	public class CubeNetworkRoutingTraceFlag { }

	public class CubeNetworkSessionTraceFlag { }

	public class CubeNetworkOperationTraceFlag { }

	public class CubeNetworkOperationStateTraceFlag { }

	public class CubeNetworkOperationEventsTraceFlag { }

	public class CubeNetworkRoutingVerboseTraceFlag { }

	public class CubeNetworkRoutingJournalTraceFlag { }

	public class CubeNetworkOperationIOTraceFlag { }

	/// <summary>
	/// Enables tracing of successful operations.  Note that if disabled, only lengthy and failed
	/// network and database operations will be recorded.
	/// </summary>
	public class CubeNetworkOperationSummaryTraceFlag { }

	/// <summary>
	/// Subflag of <see cref="CubeNetworkOperationSummaryTraceFlag"/>, traces failed network
	/// operations.
	/// </summary>
	public class CubeNetworkOperationFailedTraceFlag { }

	/// <summary>
	/// Subflag of <see cref="CubeNetworkOperationSummaryTraceFlag"/>, traces lengthy network
	/// operations.
	/// </summary>
	public class CubeNetworkOperationLengthyTraceFlag { }

	/// <summary>
	/// Stand-alone flags follow. None of them inherits from the network root.
	/// </summary>
	public class CubeSegmentBuilderTraceFlag { }

	public class CubeNetworkStreamsTraceFlag { }

	public class CubeNetworkStreamFragmentTraceFlag { }

	public class CubeNetworkLogicalStreamsTraceFlag { }

	public class CubeChannelStreamEventsTraceFlag { }

	public class CubeRoutingTableTraceFlag { }

	public class CubeRouteSelectionTraceFlag { }

	public class CubeNodeQualityTraceFlag { }

	/// <summary>
	/// Suppresses sending messages to the network.
	/// </summary>
	public class CubeNetworkSuppressMessageSendTraceFlag { }

	/// <summary>
	/// Suppresses the receiption of messages from the network.
	/// </summary>
	public class CubeNetworkSuppressMessageReceiveTraceFlag { }

	/// <summary>
	/// Stand-alone, with no tie to the consensus flag classes.
	/// </summary>
	public class CubeConsensusDefectsTraceFlag { }
}
