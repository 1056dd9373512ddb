/*
 * Aggregates PerformanceData records per event key in one lazily created process-wide instance.
 * ReportEvent updates a record under a lock, and the GetStatus methods return copies taken under
 * the same lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Common.Statistics {
    public class PerformanceMonitor {
        public static PerformanceMonitor Instance {
            get {
                return _instance.Value;
            }
        }

        public PerformanceMonitor() {
            _statusmap = new Dictionary<string, PerformanceStatus>();
        }

        /// <summary>
        /// The average is updated before Count because it weights the old average by the old count:
        /// 2 s over 3 events plus a 6 s record for 3 events gives (2×3+6)/6 = 2 s. Records with
        /// Count 0 only add duration, lowering Throughput in events per second.
        /// </summary>
        public void ReportEvent(PerformanceData pdata) {
            lock(_statusmap) {
                if(!_statusmap.TryGetValue(pdata.EventKey, out var status)) {
                    status = new PerformanceStatus();
                    status.EventKey = pdata.EventKey;
                    _statusmap.Add(pdata.EventKey, status);
                }

                    // update average throughput
                if(0 < pdata.Count) {
                    status.AverageDuration = (status.AverageDuration * status.Count + pdata.Duration) / (status.Count + pdata.Count);
                }

                    // update total duration spent in event
                status.TotalDuration += pdata.Duration;
                    // update total event count
                status.Count += pdata.Count;

                    // update throughput
                if(0 < status.TotalDuration) {
                    status.Throughput = status.Count / status.TotalDuration;
                }
            }
        }

        /// <summary>
        /// Copies keep callers from seeing a record change under them.
        /// </summary>
        public IEnumerable<PerformanceStatus> GetStatus() {
            lock(_statusmap) {
                return _statusmap.Values
                            .Select(e => e.Clone())
                            .ToList();
            }
        }

        /// <summary>
        /// Returns null for a key never reported.
        /// </summary>
        public PerformanceStatus GetStatus(string perfkey) {
            PerformanceStatus result = null;

            lock(_statusmap) {
                if(_statusmap.TryGetValue(perfkey, out var status)) {
                    result = status.Clone();
                }
            }

            return result;
        }

        private static readonly Lazy<PerformanceMonitor>            _instance = new Lazy<PerformanceMonitor>(() => new PerformanceMonitor());
        private readonly Dictionary<string, PerformanceStatus>      _statusmap;
    }
}
