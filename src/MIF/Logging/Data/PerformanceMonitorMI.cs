/*
 * A record that describes the performance monitor: its type name, processor count and managed
 * memory in bytes.
 */
using Common;

namespace MIF.Logging.Data
{
	public class PerformanceMonitorMI
	{
		public string Implementation;

		public int NumberOfProcessors;

		public long TotalMemory;
	}
}
