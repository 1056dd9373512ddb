namespace Common.Statistics {
    /// <summary>
    /// Carries one sample from an event to the monitor; a Count of 0 adds duration but leaves the
    /// average unchanged.
    /// </summary>
    public class PerformanceData {
        // identifies the event channel
        public string   EventKey;
        // duration in seconds with fractional part
        public double   Duration;
        // number of events, or 0 if not available
        public long     Count;
    }
}
