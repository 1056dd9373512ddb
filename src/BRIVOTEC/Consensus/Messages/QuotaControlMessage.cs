/*
 * Contingent message for quota exchanges, neither keyed nor a ConsensusMessage, holding an inquiry
 * action, a byte count and provider promises.
 */
using System;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Consensus.Messages
{
    public class QuotaControlMessage : ContingentMessage
    {
        public const ushort TypeID = 0x12;

        public QuotaInquiryAction Action;
        public long BytesAffected;
        public System.Collections.Generic.List<QuotaPromise> Promises;

        public QuotaControlMessage()
        {
        }
    }
}
