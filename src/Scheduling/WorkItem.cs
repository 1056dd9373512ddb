/*
 * Pairs an action with the Priority that picks its queue; a worker thread calls DoWork to run it.
 */
using System;

namespace Scheduling
{
    public class WorkItem
    {
        public Priority Priority { get; }
        public WorkItem(Action action, Priority priority = Priority.Lowest)
        {
            Action = action; Priority = priority;
        }
        protected Action Action { get; }

        public void DoWork() => Action.Invoke();
    }
}
