/*
 * Reports scheduling queues as records, each with a priority and waiting, maximum and total
 * counts. Queues is not initialized here, so GetRecords can return null.
 */
using System.Collections.Generic;

using QUASADEX.Attributes;

namespace QUASADEX.Commands.Logging.Results
{
    public class SchedulingQueueStatus
    {
        public string Priority;
        public int WaitingCount;
        public int MaximumCount;
        public long TotalCount;
    }

    public class SchedulingStatus: RecordSource<SchedulingQueueStatus>
    {
        public List<SchedulingQueueStatus> Queues;

        public override IEnumerable<object> GetRecords()
        { 
            return this.Queues;
        }
    }
}
