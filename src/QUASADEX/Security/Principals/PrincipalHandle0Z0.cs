/*
 * Supplies a lazily created timer scheduler and maps the principal's internal state onto the
 * public ObjectState values. It implements Refresh by queueing a RefreshEvent and, when Update is
 * requested, blocking until that event completes.
 */
using Common.Logging;
using QUASADEX.Interfaces;
using Common;
using QUASADEX.Commands;
using System;
using static QUASADEX.Security.Principals.PrincipalHandle000Abstract;

namespace QUASADEX.Security.Principals
{
    public abstract class PrincipalHandle0Z0 : PrincipalHandle090Freshness
    {
        protected override TimerScheduler Scheduler
        {
            get
            {
                return _scheduler.Value;
            }
        }
        /// <summary>
        /// Creates a single TimerScheduler on the first read of Scheduler; the default Lazy mode
        /// makes that creation thread-safe.
        /// </summary>
        private readonly Lazy<TimerScheduler> _scheduler = new Lazy<TimerScheduler>(() => new TimerScheduler());

        public PrincipalHandle0Z0(IExecutionTarget target) : base(target)
        {
            return;
        }

        public sealed override ObjectState GetObjectState()
        {
            ObjectState result;
            if (State is Accepted)
            {
                result = ObjectState.accepted;
            }
            else if (State is ReadyPrincipalState)
            {
                result = ObjectState.ready;
            }
            else if (State is Failed)
            {
                result = ObjectState.failed;
            }
            else
            {
                // Any state other than accepted, ready or failed reports working.
                result = ObjectState.working;
            }
            return result;
        }

        public override void Refresh(PrincipalRefreshOption options)
        {
            RefreshEvent e;
            // The event is queued before any wait. ProcessRefresh completes it immediately unless
            // Update is set and the freshness, name or principal state is not yet settled.
            QueueEvent(e = new RefreshEvent(options));
            if ((options & PrincipalRefreshOption.Update) != 0)
            {
                using (new WaitableContext(true, this))
                {
                    // Blocks inside a WaitableContext on this principal until ProcessRefresh or
                    // the waiter queue completes the event.
                    e.WaitAndValidate();
                }
            }
            return;
        }
    }
}
