/*
 * Adds the Ready state and a blocking WaitReady. A wait request is queued as an event and
 * completed at once when the namespace is Ready. It is parked while the namespace is Initial or
 * Loading, and fails in any other state. When the root synchronizer collection loads in an opening
 * state, the namespace becomes Ready and every parked wait is completed.
 */
namespace DORLERIA.Namespaces.Implementation
{
    using DORLERIA.Extensions;
    using DORLERIA.Namespaces;
    using global::Common;
    using System;

    public abstract class Namespace14Readiness : Namespace13Interchange
    {
        public override Boolean IsReady => State is Ready;

        protected Namespace14Readiness()
        {
            _queue = new WaitableEventQueue<WaitReadyEvent>();

            AddHandler<WaitReadyEvent>(ProcessWaitReady);
        }

        public void WaitReady()
        {
            // Blocks the caller until the queued event is completed, then validates its result.
            QueueEvent(new WaitReadyEvent())
                .WaitAndValidate();
        }

        protected override void OnRootSynchronizerCollectionLoaded()
        {
            // Must run on event processing, the same context as ProcessWaitReady, so a wait cannot
            // be parked after the queue has been completed.
            ValidateEventProcessing(true);

            if (State is OpeningState)
            {
                SetState(new Ready());
                _queue.Complete(null);
            }
        }

        private void ProcessWaitReady(WaitReadyEvent e)
        {
            if (State is Ready)
            {
                e.Complete(null);
            }
            else if (State is Initial || State is Loading)
            {
                _queue.Enqueue(e);
            }
            else
            {
                e.Complete(new InvalidOperationException("E2808-06: CUBE namespace [" + this + "] cannot wait ready in state [" + State + "]."));
            }
        }

        private class WaitReadyEvent : WaitableEvent
        {
            public override String ToString() => GetType().Name;
        }

        private readonly WaitableEventQueue<WaitReadyEvent> _queue;
    }
}
