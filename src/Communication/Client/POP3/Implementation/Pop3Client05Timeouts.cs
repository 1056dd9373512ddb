/*
 * Adds a timer scheduler and a greeting timeout. Every state change cancels the timer keyed by the
 * old state. Entering ReadPrompt arms a 5d timeout keyed by that state, which queues a
 * PromptTimeoutEvent. If the client is still in ReadPrompt when that event is handled, an
 * ErrorEvent is queued; otherwise the event is reported as unhandled.
 */
using System;
using Common;

namespace Communication.Client.POP3.Implementation
{
    public abstract class Pop3Client05Timeouts : Pop3Client04Parameters
    {
        private readonly TimerScheduler _scheduler;
        public override TimerScheduler Scheduler => _scheduler;

        protected Pop3Client05Timeouts()
        {
            _scheduler = new Common.TimerScheduler();
            AddHandler<PromptTimeoutEvent>(ProcessPromptTimeout);
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            Scheduler.CancelTimeout(sold);

            if (snew is ReadPrompt)
            {
                Scheduler.SetTimeout(snew, 5d, delegate { QueueEvent(new PromptTimeoutEvent()); });
            }

        }

        private void ProcessPromptTimeout(PromptTimeoutEvent e)
        {
            if (State is ReadPrompt) { QueueEvent(new ErrorEvent(new Exception("E2204-16: POP3 prompt timeout."))); }
            else { ReportUnhandledEvent(e); }
        }

        private class PromptTimeoutEvent : Pop3ClientEvent { }
    }
}
