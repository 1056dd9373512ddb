/*
 * Aggregated figures for one event key, kept and copied by PerformanceMonitor; only this assembly
 * can create instances.
 */
namespace Common.Statistics {
    public class PerformanceStatus {
        public string   EventKey;
        public double   Throughput;
        public double   TotalDuration;
        public double   AverageDuration;
        public long     Count;

        internal PerformanceStatus() {
        }

        internal PerformanceStatus Clone() {
            var clone = (PerformanceStatus)MemberwiseClone();
            clone.EventKey = EventKey;
            return clone;
        }
    }
}
