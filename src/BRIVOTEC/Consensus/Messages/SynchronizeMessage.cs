/*
 * Internal consensus message listing lost keys together with a time, a certificate and a routing
 * vector.
 */
using System;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus.Messages
{
    internal class SynchronizeMessage : ConsensusMessage
    {
        public const ushort TypeID = 0x11;

        public ConsensusKey[] Lost;
        public DateTime Last;
        public CubeNetCertificate Certificate;  // might be anonymous
        public RoutingVector Routing;

        public SynchronizeMessage()
        {
        }

        /// <summary>
        /// Needs Sender and Recipient set. A null Lost prints nothing for the count, giving for
        /// example "SynchronizeMessage(a,b, )".
        /// </summary>
        public override string ToString()
            => GetType().Name + "(" + Sender.NetworkName + "," + Recipient.NetworkName + ", " + Lost?.Length + ")";
    }
}
