namespace Cube.Interface.Synchronization
{
    /// <summary>
    /// Reports result of Synchronization.Read method.
    /// </summary>
    public class SynchronizationReadResult
    {
        /// <summary>
        /// Specifies last timestamp of observation interval.
        /// </summary>
        public long LastTimestamp;

        /// <summary>
        /// Specifies consensus key-array dataword.
        /// </summary>
        public byte[] ConsensusKeyArray;
    }
}
