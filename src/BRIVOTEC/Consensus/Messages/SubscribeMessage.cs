/*
 * Keyed message with a single Enable flag.
 */
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Messages
{
    public class SubscribeMessage : KeyMessage
    {
        public const ushort TypeID = 0x30;

        public bool Enable;

        public SubscribeMessage()
        {
        }
    }
}
