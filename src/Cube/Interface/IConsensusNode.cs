using System;
using Common;
using Cube.Consensus;
using Cube.Consensus.Routing;
using Cube.Consensus.States;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Events;
using Cube.Interface.Mark;
using Cube.Interface.Network;

namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// IContingentSettings
    ///
    /// <summary>
    /// Defines methods and properties necessary to isolate from concrete types of
    /// configurable values.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IContingentSettings
    {
        /// <summary>
        /// The bit of routing table configuration
        /// </summary>
        int Bitness { get; }

        /// <summary>
        /// The minimum number of members to maintain by shard entry
        /// </summary>
        int MinimumRedundancy { get; }

        /// <summary>
        /// The maximum number of members to maintain by shard entry
        /// </summary>
        int MaximumRedundancy { get; }

        /// <summary>
        /// The minimum number of normal consensus nodes to participate
        /// in consensus
        /// </summary>
        int MinimumConsensusNodes { get; }

        /// <summary>
        /// Gets a value indicating whether transvalid authentication is disabled.
        /// </summary>
        bool DisableTransvalidation { get; }

        /// <summary>
        /// Gets a value indicating whether the node should start in the consensus cycle
        /// isolation mode.
        /// </summary>
        bool Singular { get; }

        /// <summary>
        /// Gets a value indicating whether use of UDP for network access is supported.
        /// </summary>
        bool SupportUDP { get; }

        /// <summary>
        /// Gets a value indicating whether use of TCP for network access is supported.
        /// </summary>
        bool SupportTCP { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IConsensusNode
    ///
    /// <summary>
    /// Defines the operations and events of a consensus node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    [ObjectFactory]
    public interface IConsensusNode : INode, IObjectWithAddress, INodeDataSource, INodeCertificateManagement, INodeDiagnostics, IRoutingEntry, INodeRouting
    {
        /// <summary>
        /// Disabled and Muted can be set from outside, separately from the consensus state.
        /// </summary>
        bool Disabled { get; set; }

        object Discovery { get; }

        bool Muted { get; set; }

        INetwork Network { get; }

        /// <summary>
        /// Reports whether enough consensus nodes take part. The minimum comes from
        /// Settings.MinimumConsensusNodes.
        /// </summary>
        bool IsConsensusSufficient { get; }

        bool IsProposing { get; set; }

        int NumberOfActiveLocalStates { get; }

        /// <summary>
        /// The number of routes this node currently holds.
        /// </summary>
        int RouteCount { get; }

        IContingentSettings Settings { get; }

        event EventHandler StateChanged;

        event NodeProviderEventHandler ProviderDispatch;

        event NodeImportEventHandler ImportDispatch;

        event NodeTransferEventHandler TransferDispatch;

        event NodeStatusEventHandler StatusMessageReceived;

        event NodeRoutingEntryValidationHandler RoutingEntryValidation;

        event EventHandler RoutingTableChanged;

        event NodeConsensusEventHandler ConsensusOccured;

        event NodeInquiryEventHandler InquiryDispatch;

        event StorageBindingEventHandler StorageBindingDispatch;

        event MarkReportEventHandler MarkReportDispatch;

        event NodeIncidentEventHandler IncidentDispatch;

        /// <summary>
        /// Applies the settings, which are then exposed through Settings.
        /// </summary>
        void Configure(IContingentSettings settings);

        /// <summary>
        /// Starts discovery. InitiateSynchronization starts synchronization separately.
        /// </summary>
        void InitiateDiscovery();

        void InitiateSynchronization();

        /// <summary>
        /// Looks up the local state for a key. With checkstorage set to false, the storage check is
        /// skipped.
        /// </summary>
        ILocalState LookupKeyState(byte[] key, bool checkstorage = true);

        /// <summary>
        /// The completion callback receives the resulting MarkStatus.
        /// </summary>
        void EatMarkResult(byte[] key, MarkResult mr, Action<MarkStatus> completion);

        void SetServiceCertificate(INodeServiceCertificate certificate);

        /// <summary>
        /// Asks for the routing entry at the given address to be validated again. The
        /// RoutingEntryValidation event relates to that validation.
        /// </summary>
        void RevalidateRoutingEntry(Address address);

        /// <summary>
        /// Sends a message and passes the callback object along with it.
        /// </summary>
        void Send(ITransmissionCallback ls, IMessage message);

        /// <summary>
        /// The reason for the shutdown is passed as a plain object.
        /// </summary>
        void Shutdown(object reason);
    }
}

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// DataStorageDisposition
    ///
    /// <summary>
    /// Represents a value that specifies the status of the data volume in the data
    /// connectivity mark.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum DataStorageDisposition
    {
        /// <summary>
        /// Of unknown status
        /// </summary>
        Unspecified,

        /// <summary>
        /// Shows that the voting volume data exists
        /// </summary>
        Confirmed,

        /// <summary>
        /// No vote volume data
        /// </summary>
        Unavailable
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IConsensusOperation
    ///
    /// <summary>
    /// Behavior settings for key-level local consensus processing
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IConsensusOperation : IOperation, IDisposable {
        /// <summary>
        /// Each consensus operation works on a single key.
        /// </summary>
        byte[] Key { get; }

        /// <summary>
        /// The initiator starts the operation toward the given recipient addresses.
        /// </summary>
        void Begin(INode initiator, System.Collections.Generic.IEnumerable<Address> recipients);

        void Send(IMessageRequest m);
    }

    /* --------------------------------------------------------------------- */
    ///
    /// AttachmentEventCode
    ///
    /// <summary>
    /// Represents a value that specifies the type notification operation
    /// in consensus operation.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum AttachmentEventCode
    {
        /// <summary>
        /// undefined state
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// attachment to the external data storage device
        /// </summary>
        ProviderWrite,

        /// <summary>
        /// attachment of the master signature data
        /// </summary>
        MarkStart,

        /// <summary>
        /// attachment in the node import process
        /// </summary>
        ImportWrite,

        /// <summary>
        /// signature data attachment of the master
        /// </summary>
        MarkApplied
    }

    /// <summary>
    /// The key state as one node sees it for a given peer address. Sequence increases with each
    /// change that is transmitted.
    /// </summary>
    public interface INodeKeyState {
        /// <summary>
        /// Opponent address
        /// </summary>
        Address Address { get; }

        /// <summary>
        /// Holds a number that increases as the status change of the ip address
        /// is transmitted.
        /// </summary>
        long Sequence { get; }

        /// <summary>
        /// Indicates whether the peer expects a response.
        /// </summary>
        bool WantResponse { get; }
        /// <summary>
        /// The state of the NegotiatedKeyState is held.
        /// </summary>
        RoundState RState { get; }

        IRoutingEntry Routing { get; }

        /// <summary>
        /// Retain a destination routing table entry and the address of
        /// the opponent's proposal destination.
        /// </summary>
        Cube.Consensus.States.Distributed.Proposal Proposal { get; }

        /// <summary>
        /// Cycle determination assertion flag of the key status.
        /// </summary>
        bool IsCycleMember { get; }

        /// <summary>
        /// The only property here that can be set from outside.
        /// </summary>
        string CycleID { get; set; }

        /// <summary>
        /// An address collection of defect reporting nodes.
        /// This is the same relationship as in MasterList defect candidates.
        /// </summary>
        Address[] DefectReporters { get; }

        /// <summary>
        /// The master list and the storage bindings the peer already held for this key.
        /// </summary>
        IMasterList ExistingMasterList { get; }

        IDataStorageBinding[] StorageBindings { get; }

        System.DateTime LastAttachment { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// INodeLocalKeyState
    ///
    /// <summary>
    /// User state definition
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface INodeLocalKeyState: INodeKeyState {
        /// <summary>
        /// Adds the local cycle tag to the shared key state.
        /// </summary>
        long CycleTag { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// StorageBindingFilter
    ///
    /// <summary>
    /// Provides the values needed to test storage bindings.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public delegate bool StorageBindingFilter(Cube.Interface.Consensus.StorageBindingFlags flags, Address address);

    /// <summary>
    /// The per-key consensus state held by one node. It combines persisted data (PS), active
    /// consensus data and the round state.
    /// </summary>
    public interface ILocalState : ITransmissionCallback, IDisposable {
        //
        // Basic stateful properties
        //
        byte[] Key { get; }

        /// <summary>
        /// The node that owns this state. All sending and storage go through it.
        /// </summary>
        INodeWithKeySet Node { get; }

        INodeLocalKeyState Self { get; }

        /// <summary>
        /// The states received from peers, kept apart from the local Self state.
        /// </summary>
        INodeKeyState[] TransmittedStates { get; }

        System.Collections.Generic.IEnumerable<Address> CongregationListeners { get; }

        System.Collections.Generic.IEnumerable<Address> ResultListeners { get; }

        //
        // Persistent storage data
        //
        IPersistedNodeKeyState PS { get; }

        /// <summary>
        /// Persisted values come from the store. MasterList and ConsensusMaster hold the data from
        /// the active round.
        /// </summary>
        IMasterList PersistedMasterList { get; }

        IMasterListResult FoundMaster { get; }

        System.Collections.Generic.IEnumerable<IDataStorageBinding> PersistedStorageBindings { get; }

        //
        // Active consensus data
        //
        IMasterListResult ConsensusMaster { get; }

        /// <summary>
        /// The master list.
        /// </summary>
        IMasterList MasterList { get; }

        System.Collections.Generic.IEnumerable<IDataStorageBinding> StorageBindings { get; }

        System.DateTime LastAttachment { get; }

        System.DateTime NextAttachment { get; }

        /// <summary>
        /// Returns a value that indicates whether the key state has been persisted as a
        /// masterlist key.
        /// </summary>
        bool IsPersisted { get; }

        /// <summary>
        /// IsMaster, IsPersisted and IsProcessing describe this key only, not the whole node.
        /// </summary>
        bool IsMaster { get; }

        bool IsProcessing { get; }

        //
        // User state
        //
        RoundState RState { get; }

        string DebugState { get; }

        /// <summary>
        /// Returns the trace buffer as a single string.
        /// </summary>
        string ReadTraceBuffer();

        /// <summary>
        /// Handle DPML mark result assertion
        /// </summary>
        /// <returns>Returns truth that has been installed.</returns>
        bool EatMarkResult(MarkResult result, Action<MarkStatus> completion);

        /// <summary>
        /// Reports whether the given address is treated as a defect for this key.
        /// </summary>
        bool IsDefect(Address address);

        void SatisfySearch(IMasterListResult result);

        void PropagateSearch();

        /// <summary>
        /// The continuation runs on success and the error handler runs on failure. Both receive
        /// their argument.
        /// </summary>
        void SynchronizeQuery(SynchronizationContext context, Action<ILocalState> continuation, Action<Exception> errorhandler);

        void SynchronizeExport(SynchronizationContext context, Action<ILocalState> continuation, Action<Exception> errorhandler);

        bool ShouldBeInitiallyDefect(Address address);

        //
        // Core operations
        //
        void Process(Cube.Interface.Network.IMessage message);

        /// <summary>
        /// Sends a request within a mark context and returns the request.
        /// </summary>
        Cube.Interface.Network.IMessageRequest SendRequest(IMarkContext context, Cube.Interface.Network.IMessageRequest message);
        void SendResponse(IMarkContext context, Cube.Interface.Network.IMessageResponse message);

        /// <summary>
        /// The return value reports whether the report was accepted.
        /// </summary>
        bool ReportStorageLocations(DataStorageDisposition disposition, System.Collections.Generic.IEnumerable<Address> locations);

        /// <summary>
        /// With confirm set, the locations are registered as confirmed rather than only proposed.
        /// </summary>
        bool RegisterStorageBindings(System.Collections.Generic.IEnumerable<Address> locations, bool confirm);

        bool RegisterStorageBindings(IDataStorageBinding[] bindings);

        /// <summary>
        /// Returns the set of addresses that result from merging the given bindings with the
        /// existing ones.
        /// </summary>
        System.Collections.Generic.HashSet<Address> ConsolidateExistingBindings(System.Collections.Generic.IEnumerable<IDataStorageBinding> bindings);

        void ReportMark(IMarkContext context, bool completed = false);

        void ReportAttachment(
            object argument,
            AttachmentEventCode eventcode);

        //
        // endnode push
        //
        void InitiateAttachmentPush(IMarkContext context, Address node);

        void ReceiveAttachmentPushResponse(Cube.Interface.Network.IMessage response);

        void FailAttachmentPush(
            Cube.Interface.Network.IMessage original,
            Cube.Interface.Network.TransmissionStatus status);
    }
}
