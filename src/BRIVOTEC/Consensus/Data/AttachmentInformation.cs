using System;

namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// <b>Details of a consensus attachment as stored in the consensus database.</b>
    /// <para/>
    /// </summary>
    public class AttachmentInformation
    {
        /// <summary>
        /// Filled from CUBE_P_AttachmentRead columns; Index is null where the database holds NULL.
        /// </summary>
        public String ContentType;
        public String Index;
        public Byte[] Content;
        public DateTime MasterTimestamp;
        public Int64 MasterSequence;
        public Int32 Position;
        public Byte[] AttachmentDigest;

    } // end of class AttachmentInformation
} // end of namespace BRIVOTEC.Consensus.Data
