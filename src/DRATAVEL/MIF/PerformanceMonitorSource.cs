/*
 * Answers monitoring queries about the shared PerformanceMonitor. With no path segments, Query
 * returns a self record naming the monitor's implementation type, plus a record set listing the
 * single collection, Counters. Otherwise the first segment picks a collection, and only Counters
 * is recognised. Counters is built from the monitor's statuses, sorted by event key, each mapped
 * to a PerformanceCounterMI.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MIF;
using MIF.Converters;
using MIF.Data;
using Common;
using Common.Statistics;

namespace DRATAVEL.MIF
{
    using Data;

    internal class PerformanceMonitorSource : IMISource
    {
        #region Public properties

        /// <summary>
        /// Evaluated on every access rather than cached.
        /// </summary>
        public static PerformanceMonitor Monitor => PerformanceMonitor.Instance;

        #endregion

        #region Implementation of IMISource

        public Task<MIResult> Query(MIQuery query)
        {
            MIQueryAnalyzer mqa = new MIQueryAnalyzer(query);
            MIResult res = new MIResult() { Origin = GetType().Name };

            if (mqa.NumberOfSegments == 0)
                res = res.WithRecordSet(MIRecordSetFactory.CreateSelf(GetStatus())).WithRecordSet(GetCollectionsRS());
            else  // Query is in specific collection:
            {
                // Only the first segment is used, so any later segments are ignored.
                var collection = mqa.Names.First();

                switch (collection)
                {
                    case "Counters":
                        res = res.WithRecordSet(GetCounters());
                        break;
                    default:
                        // Thrown directly to the caller, not returned as a faulted task, since
                        // Query is not async.
                        throw new NotSupportedException(
                            $"E4853-04: collection {collection.Quote()} not found.");
                }
            }

            // All the work is synchronous, so the result is returned in an already completed task.
            return Task.FromResult(res);
        }


        private PerformanceMonitorMI GetStatus()
        {
            return new PerformanceMonitorMI(){ Implementation = Monitor.GetType().AssemblyQualifiedName};
        }

        private MIRecordSet GetCollectionsRS()
        {
            MIRecordSet collectionsRS = MIRecordSetFactory.CreateCollection(new MICollection("Counters"));
            return collectionsRS;
        }


        #endregion

        #region Implementation of PerformanceMonitor-specific queries

        public MIRecordSet GetCounters()
        {
            var rs = MIRecordSetFactory.Create("Counters",
                Monitor.GetStatus().OrderBy(s => s.EventKey).Select(s => new PerformanceCounterMI(s)));
            return rs;
        }

        #endregion
    }
}
