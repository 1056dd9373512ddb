/*
 * Field container for a statistics snapshot: contingent and network names, timestamp, raw address,
 * disabled flag, key counts and maximum, average affinity, interval quotient and buckets.
 */
using System;

namespace BRIVOTEC.Consensus.Data
{
    public class StatisticsSummary
    {
        public string ContingentName;
        public DateTime Timestamp;
        public byte[] Address;
        public bool IsDisabled;
        public long MaximumNumberOfKeys;
        public int TotalNumberOfKeys;
        public double AffinityAverage;
        public int IntervalQuotient;
        public StatisticsBucket[] Buckets;
        public string NetworkName;
        public string KeyIdentifier;

        public StatisticsSummary()
        {
        }
    }
}
