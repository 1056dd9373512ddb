/*
 * Plain field container for one node's part in a congregation: address, score, routing, pending
 * attachments, an existing master list, the accepted cycle and two timestamps. It has no
 * behaviour, and every field starts at its default.
 */
using System;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Data
{
    public class CongregationToken
    {
        public CycleIdentifier AcceptedCycle;
        public NetworkAddress Address;
        public AttachParameters[] AttachmentsPending;
        public MasterList MasterListExisting;
        public double Score;
        public RoutingVector Routing;
        public DateTime TimeCreated;
        public DateTime LastModified;

        public CongregationToken()
        {
        }
    }
}
