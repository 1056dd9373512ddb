/*
 * Pairs a node address with its routing vector; the Candidate constructor copies those two values
 * and drops angle, key, score and coordinates.
 */
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
namespace BRIVOTEC.Consensus.Data
{
    public class RoutingRecord
    {
        public NetworkAddress Address { get; set; }
        public RoutingVector Routing { get; set; }

        public RoutingRecord() { }
        public RoutingRecord(Candidate candidate)
        {
            Address = candidate.Address;
            Routing = candidate.Routing;
        }
    }
}
