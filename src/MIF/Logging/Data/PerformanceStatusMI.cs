/*
 * One performance counter row, filled by MIPerformanceStatistics.ConvertPerformanceData. EventKey
 * has no column descriptor, and the three numeric columns are right-aligned.
 */
using MIF.Data;
using Common;

namespace MIF.Logging.Data
{
	public class PerformanceStatusMI
	{
		public string EventKey;

		[ColumnDescriptor(Alignment = MIColumnAlignment.Right, Style = "performance-rate", Width = "3cm")]
		public double Throughput;

		[ColumnDescriptor(Alignment = MIColumnAlignment.Right, Style = "duration", Width = "3cm")]
		public double Duration;

		[ColumnDescriptor(Alignment = MIColumnAlignment.Right, Width = "2cm")]
		public long Count;
	}
}
