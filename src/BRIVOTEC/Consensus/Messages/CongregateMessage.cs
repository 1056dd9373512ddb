using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Messages
{
    /// <summary>
    /// Key-bound message that carries reports, routing records, tokens and waiters from one
    /// candidate to a neighbour in the chosen cycle direction.
    /// </summary>
    public sealed class CongregateMessage : KeyMessage
    {
        // acceptable duplicates:
        // - recipient = sender
        // - the authorative candidate is sender independent
        // - candidates share reports and relay while discarding duplicates
        public const ushort TypeID = 0x02;

        /// <summary>
        /// Only the first letter of the direction name is printed by ToString.
        /// </summary>
        public CongregationDirection Direction;     // required
        public Report[] Reports;                    // nullable
        /// <summary>
        /// Routing is required, while reports, tokens and waiters may be null; ToString prints
        /// nothing for a null length.
        /// </summary>
        public RoutingRecord[] Routing;             // required
        public CongregationToken[] Tokens;          // nullable
        public NetworkAddress[] Waiters;            // nullable

        public CongregateMessage()
        {
        }

        public override string ToString()
            => "CongregateMessage(" + Sender + "," + Recipient + "," + Direction.ToString()[0] + "," + Tokens?.Length + "," + Routing?.Length + "," + Waiters?.Length + ")";
    }
}
