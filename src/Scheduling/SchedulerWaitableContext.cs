/*
 * A WaitableContext that reports itself as a worker; each scheduler worker runs its item inside
 * one.
 */
using Common;

namespace Scheduling
{   
    internal class SchedulerWaitableContext : WaitableContext
    {
        protected override bool GetIsWorker() => true;

        public SchedulerWaitableContext() : base(true, null) { }
    }
}
