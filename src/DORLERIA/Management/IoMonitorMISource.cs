/*
 * Publishes the I/O context monitor's operation counters as a single self record set and answers
 * only queries with an empty path.
 */
using System;
using MIF;
using MIF.Converters;
using MIF.Data;

using DORLERIA.Management.Data;
using DORLERIA.Management.Abstract;
using DORLERIA.Streams.Diagnostics;

namespace DORLERIA.Management
{
    class IoMonitorMISource : AONMISourceBase
    {

        public IoMonitorMISource()
        {
        }

        protected override MIResult Query(MIResult result, MIQueryAnalyzer qa)
        {
            if (qa.NumberOfSegments == 0)
            {
                result = result.WithRecordSet(GetIoContextMonitorMIRS());
            }
            else
            {
                // Any path with segments throws NotSupportedException, which the base class passes
                // to the query event as its error.
                throw new NotSupportedException("E4318-03: AONMI query was not supported.");
            }

            return result;
        }

        MIRecordSet GetIoContextMonitorMIRS()
        {
            // Counts are copied from the shared monitor at query time, so each query reports the
            // values current at that moment.
            var monitor = IoContextMonitor.Instance;
            var handle  = new IoContextMonitorMI
            {
                NumberOfActiveOperations = monitor.NumberOfActiveOperations,
                TotalNumberOfOperations = monitor.TotalNumberOfOperations,
            };

            var result = MIRecordSetFactory.CreateSelf(handle);
            return result;
        }
    }
}
