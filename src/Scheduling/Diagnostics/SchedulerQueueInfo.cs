/*
 * Counters for one priority queue, as filled in by PriorityScheduler.GetStatus.
 */
namespace Scheduling.Diagnostics
{
    public class SchedulerQueueInfo
    {
        public Priority Priority;
        public int WaitingCount;
        public int MaximumCount;
        public int AverageCount;
        public long TotalCount;
    }
}
