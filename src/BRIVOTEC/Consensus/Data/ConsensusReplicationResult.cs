
namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// Replication reply; RID and ConsensusKey match it to a request.
    /// </summary>
    public class ConsensusReplicationResult
    {
        public int Status;
        public byte[] ConsensusKey;
        public int NumberOfRecords;
        public int RID;

        public ConsensusReplicationResult()
        {
        }

        /// <summary>
        /// Values of Status; a new result is a success.
        /// </summary>
        public static class StatusType
        {
            public const int Success = 0;
        }
    }
}
