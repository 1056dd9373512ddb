/*
 * Concrete top layer. It owns the timer scheduler and offers the public route call, which queues a
 * RouteAddEvent and blocks until the state machine has processed it.
 */
using Common;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract class FrontendProxy0Z : FrontendProxy04Protocols
    {
        public FrontendProxy0Z()
        {
            Scheduler = new TimerScheduler();
        }

        protected override TimerScheduler Scheduler { get; }

        public void AddForwardingRoute(object listener, object destination, object protocol, double timeout, object identity)
        {
            // ParseProtocol runs on the caller's thread, so a bad protocol throws here before any
            // event is queued.
            RouteAddEvent e = QueueEvent(new RouteAddEvent
            {
                Listener = listener,
                Destination = destination,
                Protocol = ParseProtocol(protocol),
                IdleTimeout = timeout,
                Identity = identity
            });
            e.WaitAndValidate();
        }

        public void RemoveForwardingRoute(System.Net.EndPoint listener)
        {
            Log.Restraint("R2529-14: TODO: [RemoveForwardingRoute] not implemented.");
        }
    }
}
