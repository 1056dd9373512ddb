/*
 * Keyed insert request carrying attachments, the sender's routing vector and a waiter list, which
 * MessageFactory.CreateInsertRequest leaves unset.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Messages
{
    public sealed class InsertRequest : KeyMessage
    {
        public const ushort TypeID = 0x01;

        public RoutingVector Routing;
        public AttachParameters[] Attachments;
        public NetworkAddress[] Waiters;

        public InsertRequest()
            : base()
        {
        }
    }
}
