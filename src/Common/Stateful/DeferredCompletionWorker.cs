using System;
using System.Collections.Generic;
using System.Threading;

namespace Common.Stateful
{
    /// <summary>
    /// Runs completions off the event-processing thread, each on a pool thread of its own, so
    /// waiters' continuations never run inside a state machine's handler, and a completion that
    /// waits for a later one (a read callback writing to a relay stream) does not block it.
    /// </summary>
    public class DeferredCompletionWorker
    {
        public static DeferredCompletionWorker Instance { get; } = new DeferredCompletionWorker();

        public void QueueWork(Action work)
        {
            ThreadPool.QueueUserWorkItem(_ => Run(work));
        }

        private void Run(Action work)
        {
            // A failing work item is reported; the others run regardless.
            try
            {
                work();
            }
            catch (Exception x)
            {
                Log.CreateWarning()
                    .WithHeader($"W4055-25: deferred completion failed [{x.GetType().Name}]: {x.Message}")
                    .WithExceptionData(x)
                    .Submit();
            }
        }
    }
}
