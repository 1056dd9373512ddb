using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using DORLERIA.Streams.Abstract;

using Common;
using Common.Stateful;

namespace DORLERIA.Streams.IO 
{
    /// <summary>
    /// manages and serializes I/O write requests into the chosen backend fs or webserver. 
    /// </summary>
    internal class IoDispatcher : StatefulObject, IIoDispatcher 
    {
        /// <summary>
        /// pending tasks.
        /// </summary>
        private readonly HashSet<IIoDispatcherTask> _pendingtasks;

        private readonly HashSet<IIoDispatcherTask> _running;
        private readonly Queue<IIoDispatcherTask>   _queue;

        private class StartEvent : EventBase {
            public IIoDispatcherTask Task { get; }

            public StartEvent(IIoDispatcherTask task) {
                Task = task;
                }

            public override string ToString() => $"{base.ToString()}({Task})";
        }

        private class CompleteEvent : EventBase 
        {
            public IIoDispatcherTask Task { get; }

            public CompleteEvent(IIoDispatcherTask task) 
            {
                Task = task;
            }
        }

        public IoDispatcher()
        {
            _pendingtasks = new HashSet<IIoDispatcherTask>();

            _running = new HashSet<IIoDispatcherTask>();

            _queue = new Queue<IIoDispatcherTask>();

            AddHandler<StartEvent>(ProcessStart);
            AddHandler<CompleteEvent>(ProcessComplete);
        }

        /// <summary>
        /// With a limit of 1, queued I/O tasks run one at a time in arrival order.
        /// </summary>
        private const int MaximumNumberOfParallelTasks = 1;

        private bool UseQueue 
            => false;

        protected bool ShowQueue => false;

        protected void Check(bool condition,string message = null)
        {
            if (!condition){
                throw new ApplicationException(message ?? "M4302-04: dispatcher check error.");
            }
        }

        /// <summary>
        /// dispatch I/O request and trigger .Begin().
        /// </summary>
        /// <param name="iotask">the task to trigger.</param>
        public void Start(IIoDispatcherTask iotask)
        {
            // A task may be dispatched only once; a second Start throws.
            Check(!iotask.WasDispatched);
            iotask.WasDispatched = true;

            // Start and Complete only queue events, so the sets and the queue are changed only by
            // the event handlers.
            QueueEvent(new StartEvent(iotask));
        }

        /// <summary>
        /// signal I/O task complete to the dispatcher. this will reduce the
        /// active task counter of this dispatcher and start the one of the
        /// waiting tasks.
        /// 
        /// this method is only called exactly one time by each I/O task in order
        /// to achieve a balanced task count management in this dispatch class.
        /// 
        /// *** IMPORTANT ***:
        /// it is needed to call this method from anywhere where the Begin()
        /// processing could be terminated, especially even from states where
        /// we don't know yet on which thread we currently land.
        /// furthermore, also every process must be carefully prevented from
        /// deadlock if an error is raised. 
        /// </summary>
        /// <param name="iotask">the I/O task that was terminated.</param>
        public void Complete(IIoDispatcherTask iotask)
        {
            QueueEvent(new CompleteEvent(iotask));
        }

        private void ProcessStart(StartEvent e)
        {
            bool queued = false;
            Exception excp = null;

            IIoDispatcherTask iotask = e.Task;

            try 
            {
                // A duplicate start is ignored and the task stays pending.
                if (_pendingtasks.Add(iotask)){
                    if (iotask.IsIO) {
                        queued = QueueWrite(iotask);
                    }
                    else {
                        // Non-I/O tasks begin immediately, bypass the queue and do not take a
                        // running slot.
                        iotask.Begin();
                        queued = true;
                    }
                }
            }
            catch (Exception ex) {
                excp = ex;
            }

            // Tasks that failed to start or were duplicates are completed here, so the caller
            // still gets a result.
            if (!queued){
                iotask.SetComplete(excp);
            }
        }

        private void ProcessComplete(CompleteEvent e)
        {
            IIoDispatcherTask t = e.Task;

            _pendingtasks.Remove(t);

            // Only a task that held a running slot frees it and starts the next queued one.
            if (_running.Remove(t)){
                if (t.IsIO){ 
                    QueueFlush();
                }
                else {
                    Warning(true,"M4496-13: non I/O task was removed.");
                }
            }
        }

        private bool QueueWrite(IIoDispatcherTask task)
        {
            Check(IsProcessing);

            Trace(ShowQueue,$"M4496-11: +++++ QUEUE [{task}] ...");
            _queue.Enqueue(task);
            QueueFlush();

            return true;
        }

        private void QueueFlush()
        {
            Check(IsProcessing);

            while (_running.Count < MaximumNumberOfParallelTasks && 0 < _queue.Count){
                IIoDispatcherTask next = _queue.Dequeue();
                _running.Add(next);

                Trace(ShowQueue,$"M4496-11: ----- QUEUE [{next}] ...");
                // Begin runs on a pool thread so the event handler is not blocked by the write.
                Task.Factory.StartNew(() => {
                    try {
                        next.Begin();
                    }
                    catch (Exception ex) {
                        next.SetComplete(ex);
                    }
                });
            }
        }
    }
}
