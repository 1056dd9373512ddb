/*
 * Record naming the monitor's implementation type, filled by PerformanceMonitorSource.
 */
using Common;
using Common.Statistics;
using MIF.Data.Attributes;

namespace DRATAVEL.MIF.Data
{
    public class PerformanceMonitorMI
    {
        public string Implementation;
    }
}
