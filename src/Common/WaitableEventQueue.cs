using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Parks waitable events until a state allows them to complete or to be processed again.
    /// </summary>
    public class WaitableEventQueue<T> where T : WaitableEvent
    {
        private Queue<T> _queue = new Queue<T>();

        public int Count { get { lock (this) return _queue.Count; } }

        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Parks the event; false when it is parked already.
        /// </summary>
        public bool Enqueue(T e)
        {
            lock (this)
            {
                if (_queue.Contains(e))
                    return false;
                _queue.Enqueue(e);
                return true;
            }
        }

        public T Dequeue()
        {
            lock (this) return _queue.Dequeue();
        }

        /// <summary>
        /// Hands the parked events over to a new queue and leaves this one empty.
        /// </summary>
        public WaitableEventQueue<T> Detach()
        {
            var detached = new WaitableEventQueue<T>();
            lock (this)
            {
                detached._queue = _queue;
                _queue = new Queue<T>();
            }
            return detached;
        }

        /// <summary>
        /// Takes every parked event out and hands it to the action, for example to queue it again.
        /// </summary>
        public void Requeue(Action<T> action)
        {
            foreach (var e in Detach()._queue)
                action(e);
        }

        /// <summary>
        /// Completes every parked event with the error; the setter first fills in each result.
        /// </summary>
        public void Complete(Exception error = null, Action<T> setter = null)
        {
            foreach (var e in Detach()._queue)
            {
                setter?.Invoke(e);
                e.Complete(error);
            }
        }
    }
}
