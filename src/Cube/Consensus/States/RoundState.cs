namespace Cube.Consensus.States
{
    /* --------------------------------------------------------------------- */
    ///
    /// CyclePriority
    ///
    /// <summary>
    /// サイクルの優先度を表す値の定義です。
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum CyclePriority
    {
        /// <summary>
        /// その他の Backup 状態サイクルを対象とします。
        /// </summary>
        Limit = 3,

        /// <summary>
        /// Idle 状態のサイクルを対象とします。
        /// </summary>
        Third = 2,

        /// <summary>
        /// Valid 状態のサイクルを対象とします。
        /// </summary>
        Second = 1,

        /// <summary>
        /// Master 状態のサイクルを対象とします。
        /// </summary>
        Highest = 0
    }

    /* --------------------------------------------------------------------- */
    ///
    /// RoundState
    ///
    /// <summary>
    /// Represents a value of the consensus round state.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum RoundState
    {
        /// <summary>
        /// Round state to be assigned by default locally.
        /// </summary>
        unknown,

        /// <summary>
        /// Pre-consensus status in which the send request MasterList
        /// is expected to receive a response in Master.
        /// </summary>
        initial,

        /// <summary>
        /// Status of the transition to a state where the consensus
        /// status is successful because it has not been confirmed as
        /// a defect.
        /// </summary>
        congregate,

        /// <summary>
        /// Status of the transition to a state where the consensus
        /// status is successful because it is not confirmed as a defect.
        /// </summary>
        accepted,

        /// <summary>
        /// 主コンセンサスノード状態です。
        /// </summary>
        master,

        /// <summary>
        /// 副コンセンサスノード状態です。
        /// </summary>
        secondary,

        /// <summary>
        /// Status of self-destruct processing instead of the local node synchronization
        /// process due to a defect in the remote node or the
        /// state of being unable to synchronize consensus nodes.
        /// </summary>
        discarded,

        /// <summary>
        /// Status of propagating an explicit Master-Route synchronization message
        /// for processing only when an event-driven situation occurs.
        /// </summary>
        search,

        /// <summary>
        /// 不適合ノード状態です。
        /// </summary>
        defect = 99
    }
}
