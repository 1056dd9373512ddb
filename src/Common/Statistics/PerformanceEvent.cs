/*
 * Times a block of work from construction to Dispose and reports the elapsed seconds to the shared
 * PerformanceMonitor under each of its event keys. NumberOfEvents, 1 by default, tells the monitor
 * how many events that time covers.
 */
using System;
using System.Collections.Generic;

namespace Common.Statistics {
    public class PerformanceEvent : IDisposable {
        private readonly Collections.OrderedSet<string> _eventkeys;

        public DateTime StartTime {
            get;
        }

        public IEnumerable<string> EventKeys {
            get { return _eventkeys; }
        }

        public Action<PerformanceData> Submit {
            get;
        }

        public int NumberOfEvents {
            get; set;
        }

        public PerformanceEvent(params string[] eventkeys) {
            StartTime = DateTime.UtcNow;
            Submit = PerformanceMonitor.Instance.ReportEvent;
            NumberOfEvents = 1;
            _eventkeys = new Collections.OrderedSet<string>(eventkeys);
        }

        public bool AddEventKey(string argument) {
            return _eventkeys.Add(argument);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each record is timed as it is built, so later keys can show slightly longer durations;
        /// NumberOfEvents 4 over 2 s gives the monitor 0.5 s per event.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            var submit = Submit;

            if(submit is null) {
                    // nothing to do
                return;
            }

            foreach(var key in EventKeys) {
                    // submit statistics
                var pos     = new PerformanceData();
                pos.Count = NumberOfEvents;
                pos.Duration = (DateTime.UtcNow - StartTime).TotalSeconds;
                pos.EventKey = key;

                submit(pos);
            }
        }
    }
}
