/*
 * Keyed query message. MessageFactory builds requests without Parameters, and responses whose
 * Attachments are null when the result sequence was null or empty.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Messages
{
    public class QueryMessage : KeyMessage
    {
        public const ushort TypeID = 0x21;

        public QueryParameters Parameters;
        public List<AttachResult> Attachments;

        public QueryMessage()
        {
        }
    }
}
