/*
 * Extends a node with the per-key consensus services that a local key state relies on. These are
 * its mark contexts, scheduler, settings, key-state store and routing table, plus calls to insert,
 * mark, send, write and unload a key state. It can also query other addresses for defect, quality,
 * route and membership. Because it inherits IRoutingEntry and IObjectWithAddress, the node can
 * stand in as its own routing entry.
 */
using System.Collections.Generic;
using Common;
using Cube.Consensus.Routing;
using Cube.Interface.Consensus;
using Cube.Interface.Mark;
using Cube.Interface.Network;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// INodeWithKeySet
    ///
    /// <summary>
    /// Specifies the method for using the addresses and key values of this node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface INodeWithKeySet: INode, IObjectWithAddress, IRoutingEntry {
        IEnumerable<IMarkContext> ActiveMarks { get; }

        bool IsConsensusActive { get; }

        bool IsConsensusSufficient { get; }

        bool IsProposing { get; }

        TimerScheduler Scheduler { get; }

        IContingentSettings Settings { get; }

        IKeyStateStore Store { get; }

        ConsensusRoutingTable Table { get; }

        /// <summary>
        /// Inserting a local key state returns its persisted form, the same IPersistedNodeKeyState
        /// type that IKeyStateStore loads and saves.
        /// </summary>
        IPersistedNodeKeyState InsertKey(ILocalState ks);

        void Mark(ILocalState ks, MarkCode code);

        void Send(ITransmissionCallback ks, IMessage message);

        bool IsDefect(Address address);

        NodeQuality GetQuality(Address address);

        bool WriteContent(ILocalState ks, IMessage message);

        /// <summary>
        /// The params array lets a caller pass any number of bindings, including none.
        /// </summary>
        bool WriteStorageBindings(ILocalState ks, params IDataStorageBinding[] bindings);

        void Unload(ILocalState ks);

        bool IsRouteAvailable(Address address);

        bool IsConsensusMember(Address address);

        bool IsStorageMember(Address address);

        /// <summary>
        /// The completed flag lets a caller report a mark context while it is still in progress as
        /// well as at its end.
        /// </summary>
        void ReportMark(IMarkContext context, bool completed);
    }
}
