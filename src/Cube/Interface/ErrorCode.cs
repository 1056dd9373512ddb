namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// ErrorCode
    ///
    /// <summary>
    /// Represents a value error code for common communication error.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum ErrorCode
    {
        /// <summary>
        /// Aborted by unknown error
        /// </summary>
        Unspecified,

        /// <summary>
        /// Restarted by promoting to master node
        /// </summary>
        SwitchToMaster,

        /// <summary>
        /// Aborted command because no more master members are available
        /// </summary>
        NoMoreMasterMembers,

        /// <summary>
        /// Aborted process because consensus node address exhausted
        /// </summary>
        ConsensusExhausted,

        /// <summary>
        /// Aborted process by connection storage error
        /// </summary>
        StorageUnavailable,

        /// <summary>
        /// Aborted process with prohibition of object export
        /// </summary>
        ExportNotAllowed
    }
}
