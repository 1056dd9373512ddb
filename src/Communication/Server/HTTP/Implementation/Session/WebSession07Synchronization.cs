/*
 * Runs synchronization actions one at a time on background tasks. Each action's task continuation
 * completes its event with any task exception and queues a TriggerNextEvent onto the session loop,
 * which clears the running marker and starts the next queued action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;

namespace Communication.Server.HTTP.Implementation.Session
{
    public abstract class WebSession07Synchronization : WebSession06Items
    {
        private class TriggerNextEvent : SessionEvent { }

        private readonly Queue<SynchronizeEvent> _synqueue;
        private SynchronizeEvent _current;

        public WebSession07Synchronization(IWebSessionManager manager)
            : base(manager)
        {
            _synqueue = new Queue<SynchronizeEvent>();

            AddHandler<TriggerNextEvent>(e => TryTriggerNext(true));
        }

        protected override void ProcessSynchronize(SynchronizeEvent e)
        {
            _synqueue.Enqueue(e);
            TryTriggerNext(false);
        }
        /// <summary>
        /// Only the TriggerNextEvent handler passes true; ProcessSynchronize passes false, so a new
        /// request waits while another action is still running.
        /// </summary>
        private void TryTriggerNext(bool clear)
        {
            if (clear)
                _current = null;
            if (_current == null && _synqueue.Any())
            {
                var ev = _synqueue.Dequeue();
                _current = ev;

                var task = new Task(ev.Action);
                task.ContinueWith(t =>
                {
                    ev.Complete(t.Exception);
                    QueueEvent(new TriggerNextEvent());
                });
                task.Start();
            }
        }
    }
}
