/*
 * Plain message holding its own consensus key field instead of deriving from KeyMessage, and so it
 * has no access token.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical.Serialization;

namespace BRIVOTEC.Consensus.Messages
{
    public class NotificationMessage : Message
    {
        public const ushort TypeID = 0x31;

        public ConsensusKey Key;

        public NotificationMessage()
        {
        }
    }
}
