/*
 * Mutable description of one node proposed for a consensus cycle, placed on it by angle and
 * address.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Security;

namespace BRIVOTEC.Consensus.Data
{
    public class Candidate
    {
        public double Angle;
        public NetworkAddress Address;
        public ConsensusKey Key;    // optional
        public RoutingVector Routing;
        public double Score;
        public double X;
        public double Y;
        /// <summary>
        /// Example: angle 12.5 gives "012.50000000:" followed by the address. Fixed width makes
        /// angles from 0 to below 1000 sort numerically as strings, with the address breaking ties.
        /// </summary>
        public string OrderingKey => Angle.ToString("000.00000000") + ":" + Address?.ToString();

        public Candidate()
        {
        }

        public override string ToString()
            => "C(" + Address + ")";
    }
}
