/*
 * Consensus message reporting a failed request with a reason code and optional text.
 * MessageFactory.CreateFailureReport addresses it back to the request's sender. ToString prints
 * the class name, sender, recipient and reason code.
 */
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Messages
{
    public class FailureMessage : ConsensusMessage
    {
        public const ushort TypeID = 0x5F;

        public FailureReasonCode ReasonCode;
        public string ReasonText;

        public FailureMessage()
        {
        }

        public override string ToString()
            => GetType().Name + "(" + Sender + "," + Recipient + "," + ReasonCode.ToString() + ")";
    }
}
