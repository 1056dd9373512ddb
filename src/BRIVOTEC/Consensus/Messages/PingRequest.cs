/*
 * Internal message with no payload beyond Message's own fields.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical.Serialization;

namespace BRIVOTEC.Consensus.Messages
{
    internal class PingRequest : Message
    {
        public const ushort TypeID = 0x13;

        public PingRequest()
        {
        }
    }
}
