/*
 * Records one subject address and the addresses that reported it.
 */
using System.Linq;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Data
{
    public class Report
    {
        public NetworkAddress Subject;
        public NetworkAddress[] Issuers;

        public Report()
        {
        }

        /// <summary>
        /// The node that received the failure message becomes the issuer, and the node that sent it
        /// becomes the subject.
        /// </summary>
        public Report(FailureMessage message)
        {
            Issuers = new NetworkAddress[] { message.Recipient };
            Subject = message.Sender;
        }

        public Report(NetworkAddress subject, System.Collections.Generic.IEnumerable<NetworkAddress> issuers)
        {
            Subject = subject;
            // Takes a snapshot, so later changes to issuers are not reflected.
            Issuers = issuers.ToArray();
        }
    }
}
