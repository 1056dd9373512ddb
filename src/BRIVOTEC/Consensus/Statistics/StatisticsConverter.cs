/*
 * Merges per-node StatisticsSummary records into a ConsensusStatisticsDataSet, and hands a filled
 * set to FlowerBuilder for SVG output. Merging walks the summaries twice in the same order. The
 * first pass writes one Node row per summary with IDs 1, 2, 3 and so on. The second pass adds a
 * Distribution column N1, N2 and so on for the same nodes, fills it from their buckets, and tracks
 * the slot range and the largest quotient for the single Summary row.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Diagnostics;
using Common;
using Common.Logging;

namespace BRIVOTEC.Consensus.Statistics
{
    public static class StatisticsConverter
    {
        public static ConsensusStatisticsDataSet MergeConsensusStatistics(IEnumerable<StatisticsSummary> argument )
        {
            var result = new ConsensusStatisticsDataSet( );
            var total = 0.0;
            var firstslot = double.MaxValue;
            var lastslot = double.MinValue;
            var maxquotient = default(int);

            // Sorting by base32 address fixes the order, so both passes give each summary the same
            // ID.
            var summaries = argument.OrderBy( a => a.Address.ToBase32( ) ).ToArray( );

            var number = summaries.Length;

            var nodes = result.Nodes;
            var nodeid = default(int);
            foreach( var summary in summaries )
            {
                var row = nodes.NewRow( );
                row[nodes.ID] = ++nodeid;
                // Only the first eight characters of the base32 address are kept for display.
                row[nodes.Address] = summary.Address.ToBase32( ).Substring( 0, 8 );
                row[nameof( summary.AffinityAverage )] = summary.AffinityAverage;
                row["NumberOfKeys"] = summary.TotalNumberOfKeys;
                row[nameof( summary.NetworkName )] = summary.NetworkName;
                row[nameof( summary.KeyIdentifier )] = summary.KeyIdentifier;
                total += summary.AffinityAverage;
                nodes.Rows.Add( row );
            }

            // Mean of the node averages; with no summaries this is 0 divided by 0, which is NaN,
            // and FirstSlot and LastSlot keep their MaxValue and MinValue seeds.
            total /= number;

            var distribution = result.Distribution;
            nodeid = default;
            foreach( var summary in summaries )
            {
                ++nodeid;
                var nodekey = "N" + nodeid.ToString( );
                var covalue = distribution.Columns.Add( nodekey, typeof( int ) );
                if( maxquotient < summary.IntervalQuotient )
                    maxquotient = summary.IntervalQuotient;

                foreach( var interval in summary.Buckets )
                {
                    var value = interval.Affinity;
                    if( value < firstslot ) firstslot = value;
                    if( lastslot < value ) lastslot = value;

                    // Buckets from different nodes with the same affinity share one row through
                    // the Slot key, and a node without a bucket at some slot leaves DBNull there.
                    // For example, buckets 0.5 and 0.6 on N1 and 0.6 and 0.7 on N2 give three
                    // rows, with N2 empty at 0.5 and N1 empty at 0.7.
                    var findrow = distribution.Rows.Find( value );
                    if( findrow != null ) findrow[covalue] = interval.NumberOfKeys;
                    else
                    {
                        var newrow = distribution.NewRow( );
                        newrow[distribution.Slot] = value;
                        newrow[covalue] = interval.NumberOfKeys;
                        distribution.Rows.Add( newrow );
                    }
                }
            }

            distribution.AcceptChanges( );

            {
                var newrow = result.Summary.NewRow( );
                newrow["NumberOfNodes"] = number;
                newrow["AffinityAverage"] = total;
                newrow["FirstSlot"] = firstslot;
                newrow["LastSlot"] = lastslot;
                newrow["IntervalQuotient"] = maxquotient;
                result.Summary.Rows.Add( newrow );
            }

            return result;
        }

        public static void ConvertConsensusStatisticsToFlower( Stream destination, DataSet dset )
        {
            var builder = new FlowerBuilder( ) { Source = dset };
            builder.GenerateSvg( destination );
        }
    }
}
