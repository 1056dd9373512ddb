using System;
using System.Collections.Generic;
using System.Threading;

namespace Common.Stateful
{
    /// <summary>
    /// Runs completions off the event-processing thread, one at a time and in the order queued,
    /// so waiters' continuations never run inside a state machine's handler.
    /// </summary>
    public class DeferredCompletionWorker
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private bool _running;

        public static DeferredCompletionWorker Instance { get; } = new DeferredCompletionWorker();

        public void QueueWork(Action work)
        {
            lock (_queue)
            {
                _queue.Enqueue(work);
                if (_running)
                    return;
                _running = true;
            }
            ThreadPool.QueueUserWorkItem(_ => Run());
        }

        private void Run()
        {
            for (;;)
            {
                Action work;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    work = _queue.Dequeue();
                }
                // A failing work item is reported and the rest still run.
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
}
