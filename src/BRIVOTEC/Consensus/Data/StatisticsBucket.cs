/*
 * Holds an affinity value and a key count for one bucket.
 */
namespace BRIVOTEC.Consensus.Data
{
    public class StatisticsBucket
    {
        public double Affinity;
        public long NumberOfKeys;

        public StatisticsBucket()
        {
        }
    }
}
