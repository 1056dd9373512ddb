/*
 * Consensus status message carrying an intent, a routing vector, LastRTS, certificates, a SOCMID
 * and the sender's node state.
 */
using System;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus.Messages
{
    // high cost message for network discovery
    // subsequent low cost message for continuous state update
    public class StatusMessage : ConsensusMessage
    {
        public const ushort TypeID = 0x51;

        public StatusIntent Intent;
        public RoutingVector Routing;
        public DateTime LastRTS;
        public CubeNetCertificate[] Certificates;
        public byte[] SOCMID;   // SOCM identification
        public ContingentNodeState SenderNodeState;

        public StatusMessage()
        {
        }

        /// <summary>
        /// Requires both Sender and Recipient to be set, since it reads their NetworkName. Prints Q
        /// for a request and R otherwise, in the form StatusMessage(Q,sender,recipient,intent).
        /// </summary>
        public override string ToString()
            => GetType().Name + "(" + (IsRequest ? "Q" : "R") + "," + Sender.NetworkName + "," + Recipient.NetworkName + "," + Intent.ToString() + ")";
    }
}
