/*
 * Keeps a service name published on a node's network and revokes it on Stop or disposal, driven by
 * queued events. Start moves Initial to Publishing and calls ServicePublishAsync. Its completion
 * returns to the queue as PublishCompleteEvent, giving Published, which arms a timer that
 * republishes after RefreshInterval. Adapter routing changes also trigger a republish after a
 * short timer. Revoking calls ServicePublishAsync with the revoke flag and ends in Initial, or in
 * Final when disposing, where waiting Dispose calls are released and the routing handler is
 * detached.
 */
using System;
using System.Security.Authentication.ExtendedProtection;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Components
{
    public class ServicePublisher : StatefulObject
    {
        private int _id = ObjectNumberFactory.GetNextID();
        /// <summary>
        /// Set while a routing-change republish is pending, so a burst of routing changes yields
        /// one PublishEvent; cleared by ProcessPublish.
        /// </summary>
        private bool _rtcsheduled = false;
        private readonly WaitableEventQueue<WaitableEvent> _disposewaiters;
        /// <summary>
        /// Set by Dispose before its event is queued, so the completion handler can steer toward
        /// Final instead of staying published.
        /// </summary>
        private bool _wasdisposed = false;

        private class Publishing : StateBase { }
        private class Published : StateBase { }
        private class Revoking : StateBase { }

        private class RoutingChangeEvent : EventBase
        {
        }

        private class PublishEvent : EventBase
        {
        }

        private class PublishCompleteEvent : EventBase
        {
            public Exception Error;
            public PublishCompleteEvent(Exception error)
            {
                Error = error;
            }
        }

        private class RevokeEvent : EventBase
        {
        }

        private class DisposeEvent : WaitableEventTaskBase<int>
        {
        }

        public ServicePublisher(UserNetworkNode node, string servicename)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            ServiceName = servicename ?? throw new ArgumentNullException(nameof(servicename));
            _disposewaiters = new WaitableEventQueue<WaitableEvent>();
            // Subscribed here and removed only on entering Final, so a publisher that never
            // reaches Final keeps receiving routing changes.
            Node.Adapter.RoutingChange += OnAdapterRoutingChange;

            AddHandler<RoutingChangeEvent>(ProcessRoutingChange);
            AddHandler<PublishEvent>(ProcessPublish);
            AddHandler<PublishCompleteEvent>(ProcessPublishComplete);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<RevokeEvent>(ProcessRevoke);
        }

        public UserNetworkNode Node { get; }

        public double RefreshInterval => 50;

        public string ServiceName { get; }

        public override string ToString() => base.ToString() + "(" + _id.ToString() + ")";

        private TimerScheduler Scheduler => TimerScheduler.Instance;

        override protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(ServicePublisherEventsTraceFlag));

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(ServicePublisherVerboseTraceFlag));

        public void Start()
        {
            QueueEvent(new PublishEvent());
        }

        public void Stop()
        {
            QueueEvent(new RevokeEvent());
        }

        override protected void Dispose(bool disposing)
        {
            if (!_wasdisposed)
            {
                _wasdisposed = true;
                // Blocks until ProcessDispose completes the event, which may first wait for a
                // running publish and the following revoke to finish.
                QueueEvent(new DisposeEvent()).Wait();
            }
        }

        override protected void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (State is Published)
            {
                // Each entry into Published schedules the next refresh; OnExitState cancels it
                // when leaving.
                Scheduler.SetTimeout(this, RefreshInterval, () => QueueEvent(new PublishEvent()));
            }
            else if (State is Revoking)
            {
                // The revoke runs off the event thread; its result comes back as a
                // PublishCompleteEvent.
                Task.Factory.StartNew(RevokeWork);
            }
            else if (State is Final)
            {
                _disposewaiters.Complete(null);
                // base.Dispose runs only here, after the dispose waiters are released.
                Node.Adapter.RoutingChange -= OnAdapterRoutingChange;
                base.Dispose(true);
            }

        }

        override protected void OnExitState(StateBase sold)
        {
            base.OnExitState(sold);

            if (sold is Published)
            {
                Scheduler.CancelTimeout(this);
            }
        }

        private void ProcessRoutingChange(RoutingChangeEvent e)
        {
            if (!_rtcsheduled)
            {
                _rtcsheduled = true;
                TimerScheduler.Instance.SetTimeout(this, 1, () => QueueEvent(new PublishEvent()));
            }
        }

        private void ProcessPublish(PublishEvent e)
        {
            // Cleared for any PublishEvent, timer or Start alike, so the next routing change can
            // schedule again.
            _rtcsheduled = false;

            // A PublishEvent arriving while Publishing or Revoking is reported as unhandled rather
            // than deferred.
            if (State is Initial || State is Published)
            {
                SetState(new Publishing());
                Trace(Verbose, "M5098-03: publish " + ServiceName.Quote() + " ...");
                // t.Exception is null when the task succeeds and carries the failure otherwise.
                Node.ServicePublishAsync(ServiceName, false).ContinueWith(t => QueueEvent(new PublishCompleteEvent(t.Exception)));
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessPublishComplete(PublishCompleteEvent e)
        {
            // The same event ends both publish and revoke; the current state tells which one
            // finished.
            if (State is Publishing)
            {
                if (!_wasdisposed)
                {
                    SetState(new Published());
                }
                else
                {
                    // Disposed during a publish: revoke what was just published before reaching
                    // Final.
                    SetState(new Revoking());
                }
            }
            else if (State is Revoking)
            {
                if (!_wasdisposed)
                {
                    // A plain Stop returns to Initial, from which Start can publish again.
                    SetState(new Initial());
                }
                else
                {
                    SetState(new Final());
                }
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessRevoke(RevokeEvent e)
        {
            if (State is Published)
            {
                SetState(new Revoking());
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessDispose(DisposeEvent e)
        {
            bool wait = false;

            // Initial has nothing published and ends at once; the other handled states park the
            // event until entering Final releases it.
            if(State is Initial)
            {
                SetState(new Final());
            }
            else if (State is Published)
            {
                SetState(new Revoking());
                wait = _disposewaiters.Enqueue(e);
            }
            else if (State is Revoking)
            {
                wait = _disposewaiters.Enqueue(e);
            }
            else if (State is Publishing)
            {
                wait = _disposewaiters.Enqueue(e);
            }
            else ReportUnhandledEvent(e);

            if (!wait)
            {
                e.Complete(null);
            }
        }

        private void OnAdapterRoutingChange(object sender, EventArgs e)
        {
            QueueEvent(new RoutingChangeEvent());
        }

        private void RevokeWork()
        {
            Node.ServicePublishAsync(ServiceName, true).ContinueWith(t => QueueEvent(new PublishCompleteEvent(t.Exception)));
        }

    }

}
