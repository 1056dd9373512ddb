/*
 * Typed DataSet named ConsensusStatistics with three tables, Node, Distribution and Summary, which
 * the constructor creates and exposes as properties; StatisticsConverter fills them, and
 * FlowerBuilder reads them back by those table names.
 */
using System.Data;

namespace BRIVOTEC.Consensus.Statistics
{
    public class ConsensusStatisticsDataSet : DataSet
    {
        public ConsensusStatisticsDataSet.NodeTable Nodes { get; }
        public ConsensusStatisticsDataSet.DistributionTable Distribution { get; }
        public ConsensusStatisticsDataSet.SummaryTable Summary { get; }

        public ConsensusStatisticsDataSet() : base( "ConsensusStatistics" )
        {
            Tables.Add( Nodes = new NodeTable( ) );
            Tables.Add( Distribution = new DistributionTable( ) );
            Tables.Add( Summary = new SummaryTable( ) );
        }

        /// <summary>
        /// Holds one row per node, keyed by ID. The last four columns have no properties and are
        /// addressed by their name strings, so those names must match the ones used when rows are
        /// filled and read.
        /// </summary>
        public class NodeTable : DataTable
        {
            public DataColumn ID { get; }
            public DataColumn Address { get; }

            public NodeTable() : base( "Node" )
            {
                ID = Columns.Add( nameof( ID ), typeof( int ) );
                Address = Columns.Add( nameof( Address ), typeof( string ) );
                Columns.Add( "AffinityAverage", typeof( double ) );
                Columns.Add( "NumberOfKeys", typeof( int ) );
                Columns.Add( "NetworkName", typeof( string ) );
                Columns.Add( "KeyIdentifier", typeof( string ) );

                PrimaryKey = new DataColumn[] { ID };
            }
        }

        /// <summary>
        /// Holds one row per distinct slot value. The Slot primary key lets Rows.Find locate an
        /// existing row, and the converter adds the per-node count columns later.
        /// </summary>
        public class DistributionTable : DataTable
        {
            public DataColumn Slot { get; }

            public DistributionTable() : base( "Distribution" )
            {
                Slot = Columns.Add( nameof( Slot ), typeof( double ) );

                PrimaryKey = new DataColumn[] { Slot };
            }
        }

        /// <summary>
        /// Expected to hold a single row, because FlowerBuilder reads only Rows[0].
        /// </summary>
        public class SummaryTable : DataTable
        {
            public SummaryTable() : base( "Summary" )
            {
                Columns.Add( "NumberOfNodes", typeof( int ) );
                Columns.Add( "AffinityAverage", typeof( double ) );
                Columns.Add( "FirstSlot", typeof( double ) );
                Columns.Add( "LastSlot", typeof( double ) );
                Columns.Add( "IntervalQuotient", typeof( int ) );
            }
        }
    }
}
