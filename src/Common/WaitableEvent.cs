using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Common
{
    /// <summary>
    /// An event whose submitter can wait until the processing side completes it. The first
    /// Complete decides the outcome (null error means success); later calls are ignored.
    /// </summary>
    public class WaitableEvent
    {
        private readonly object _syncroot = new object();
        private EventHandler _oncomplete;
        private bool _completed;

        /// <summary>
        /// Error the event was completed with, null on success or while pending.
        /// </summary>
        public Exception Error { get; private set; }

        public bool IsCompleted => _completed;

        /// <summary>
        /// Raised once on completion; a handler added after completion runs at once.
        /// </summary>
        public event EventHandler OnComplete
        {
            add
            {
                lock (_syncroot)
                {
                    if (!_completed)
                    {
                        _oncomplete += value;
                        return;
                    }
                }
                value?.Invoke(this, EventArgs.Empty);
            }
            remove { lock (_syncroot) _oncomplete -= value; }
        }

        public virtual void Complete(Exception error = null)
        {
            EventHandler handlers;
            lock (_syncroot)
            {
                if (_completed)
                    return;
                Error = error;
                _completed = true;
                handlers = _oncomplete;
                _oncomplete = null;
                Monitor.PulseAll(_syncroot);
            }
            handlers?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Blocks until the event is completed.
        /// </summary>
        public WaitableEvent Wait()
        {
            lock (_syncroot)
            {
                while (!_completed)
                    Monitor.Wait(_syncroot);
            }
            return this;
        }

        /// <summary>
        /// Throws the completion error, with its own type and stack trace.
        /// </summary>
        public void ValidateSuccess()
        {
            if (Error != null)
                ExceptionDispatchInfo.Capture(Error).Throw();
        }

        public override string ToString() => GetType().Name;
    }
}
