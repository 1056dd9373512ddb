/*
 * Flat record for one performance counter: event key, throughput, total duration and count, filled
 * from a PerformanceStatus by the internal constructor.
 */
using MIF.Data.Attributes;
using Common.Statistics;

namespace DRATAVEL.MIF.Data
{
    public class PerformanceCounterMI
    {
        public string EventKey;

        [MICellTemplate("performance-rate")]
        public double Throughput;

        [MICellTemplate("duration")]
        public double Duration;

        public long Count;


        public PerformanceCounterMI()
        {
        }

        internal PerformanceCounterMI(PerformanceStatus argument)
        {
            EventKey = argument.EventKey;
            Throughput = argument.Throughput;
            // Duration takes the status's total duration, not a per-event figure.
            Duration = argument.TotalDuration;
            Count = argument.Count;
        }
    }
}
