/*
 * Keyed message distributing a master list with a disposition, the sender token's LastModified
 * time and one routing vector per list member. The Secondary and Discarded states are built from
 * its List, and Secondary also keeps its LastModified.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages.Abstract;

namespace BRIVOTEC.Consensus.Messages
{
    public class MasterMessage : KeyMessage
    {
        public const ushort TypeID = 0x05;

        public MasterDisposition Disposition;
        public MasterList List;
        public DateTime LastModified;
        public RoutingVector[] Routing;

        public MasterMessage()
        {
        }

        public override string ToString()
            => GetType().Name + "(" + Sender + "," + Recipient + "," + Disposition.ToString() + ")";
    }
}
