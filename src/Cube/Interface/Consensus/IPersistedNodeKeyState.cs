using Cube.Interface.Consensus;
using Cube.Interface.Network;
using System;
using System.Linq;
using Cube.Interface.Mark;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// IMasterListResult
    ///
    /// <summary>
    /// Represents the result information of the distributed protocol consensus.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IMasterListResult {
        /// <summary>
        /// The nodes found bad in this round.
        /// </summary>
        Address[] BadNodes { get; }

        string CycleIdentifier { get; }

        /// <summary>
        /// The cycle tag matches the CycleTag of the local key state.
        /// </summary>
        long CycleTag { get; }

        /// <summary>
        /// The disposition values are separate bits, so several can be combined.
        /// </summary>
        MasterListDisposition Disposition { get; }

        IMasterList MasterList { get; }

        /// <summary>
        /// PreviousMasterList holds the list from the earlier round.
        /// </summary>
        IMasterList PreviousMasterList { get; }

        IDataStorageBinding[] StorageBindings { get; }

        System.DateTime LastAttachment { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IPersistedNodeKeyState
    ///
    /// <summary>
    /// Represents a master store/read reference state for autonomous
    /// consensus node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IPersistedNodeKeyState {
        /// <summary>
        /// Reports whether data exists for this key.
        /// </summary>
        bool DataAvailable { get; }

        IMasterList MasterList { get; }

        /// <summary>
        /// The rank of this node for the key.
        /// </summary>
        int Rank { get; }

        System.DateTime LastAttachment { get; }

        IDataStorageBinding[] StorageBindings { get; }

        Address[] BadNodes { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IMasterList
    ///
    /// <summary>
    /// A structure that represents a single master list event in the
    /// consensus system.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IMasterList {
        /* ----------------------------------------------------------------- */
        ///
        /// Members
        ///
        /// <summary>
        /// The set of addresses that make up the master of this round.
        /// </summary>
        ///
        /* ----------------------------------------------------------------- */
        Address[] Members { get; }

        /* ----------------------------------------------------------------- */
        ///
        /// Disposition
        ///
        /// <summary>
        /// Results of the consensus.
        /// </summary>
        ///
        /* ----------------------------------------------------------------- */
        MasterDisposition Disposition { get; }

        /// <summary>
        /// Timestamp and Sequence order the master lists.
        /// </summary>
        long Timestamp { get; }

        long Sequence { get; }

        /// <summary>
        /// The signed master list bytes.
        /// </summary>
        byte[] DPML { get; }

        /// <summary>
        /// A link to the previous list, which forms a chain.
        /// </summary>
        IMasterList Previous { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// MasterListDisposition
    ///
    /// <summary>
    /// Specified state transitions of the proposal position
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum MasterListDisposition {
        /// <summary>
        /// If you notify it but do not assign the information.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// If you created new one.
        /// </summary>
        Created = 0x0001,

        /// <summary>
        /// If already exists the newly created proposal.
        /// </summary>
        Existing = 0x0002,

        /// <summary>
        /// If received proposal from master.
        /// </summary>
        Received = 0x0004,

        /// <summary>
        /// If it is not the latest information.
        /// </summary>
        NotCurrent = 0x0008
    }
}
