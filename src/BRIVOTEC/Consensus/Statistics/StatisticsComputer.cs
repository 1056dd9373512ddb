/*
 * Builds a statistics summary for a node by scoring each of its urn keys against the node's
 * address and routing. Scores are rounded down to multiples of 1/1024 and counted per bucket,
 * while the average uses the exact scores. For example, a score of 0.7503 falls into the 0.75
 * bucket, because floor(768.3)/1024 = 0.75.
 */
using System;
using System.Linq;
using BRIVOTEC.Consensus.Data;
using System.Collections.Generic;
using Common;

namespace BRIVOTEC.Consensus.Statistics
{
    static class StatisticsComputer
    {
        public static StatisticsSummary ComputeStatistics(this ConsensusNode node)
        {
            var result = new StatisticsSummary();
            var map = new SortedList<double, long>();

            var sum = 0.0;
            var num = 0L;
            var fract = 1024;

            result.ContingentName = node.ContingentName;
            result.Timestamp = UniqueTimeSource.GetUniqueTime();
            result.Address = node.Address.BAddress;
            result.NetworkName = node.Address.NetworkName;
            result.KeyIdentifier = node.Address.PublicKey?.KeyIdentifier;

            foreach(var key in node.Urn.Keys)
            {
                var candidate = ConsensusCycleOperations.GetCandidate(node.Address, node.Routing,key);
                var score = Math.Floor(candidate.Score * fract) / fract;
                map.TryGetValue(score, out var count);
                map[score] = count + 1;

                // Running mean: after scores 0.2 and 0.6, sum goes to 0.2 and then to
                // (1*0.2+0.6)/2 = 0.4. With no keys it stays 0.
                sum = (num * sum + candidate.Score) / (num + 1);
                num++;
            }

            result.IsDisabled = node.IsDisabled;
            // Largest bucket count, or 0 when there are no keys. TotalNumberOfKeys reads the urn
            // again, so it can differ from the number scored if keys change in between.
            result.MaximumNumberOfKeys = map.Values.DefaultIfEmpty().Max();
            result.TotalNumberOfKeys = node.Urn.Count;
            result.AffinityAverage = sum;
            result.IntervalQuotient = fract;
            result.Buckets = map.Select(pair => new StatisticsBucket
            {
                Affinity = pair.Key,
                NumberOfKeys = pair.Value
            }).ToArray();

            return result;
        }
    }
}
