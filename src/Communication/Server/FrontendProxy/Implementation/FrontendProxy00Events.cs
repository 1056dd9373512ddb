/*
 * Message types queued to the proxy's state machine. RouteAddEvent is a command: its caller waits
 * on it until the handler calls Complete. The other types are fire-and-forget reports from
 * sessions and from the expiration timer. Handlers registered in the routes and sessions layers
 * process all of them one at a time, in queue order.
 */
using Common;
using Communication.Server.FrontendProxy.Abstract;
using CaSession = Communication.Server.FrontendProxy.Abstract.Session;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract partial class FrontendProxy00
    {
        protected abstract class FrontendEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Waitable events let AddForwardingRoute block until the route handler finishes, and pass
        /// it any error the handler gave to Complete.
        /// </summary>
        protected abstract class FrontendWaitableEvent : WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        // commands

        protected class RouteAddEvent : FrontendWaitableEvent
        {
            public object Listener;
            public object Destination;
            public IProxyProtocol Protocol;
            public double IdleTimeout;
            public object Identity;
        }

        // reports

        protected class SessionIOStatusEvent : FrontendEvent
        {
            public readonly CaSession Session;
            public readonly BufferDirection Which;
            /// <summary>
            /// Which may be Both, and the handler tests each direction bit separately; Pending true
            /// selects Write and false selects Read.
            /// </summary>
            public readonly bool Pending;

            public SessionIOStatusEvent(CaSession session, BufferDirection which, bool pending)
            {
                Session = session;
                Which = which;
                Pending = pending;
            }

            public override string ToString()
            {
                return $"{base.ToString()}({Which}, {Pending})";
            }
        }

        protected class SessionTerminateEvent : FrontendEvent
        {
            public readonly CaSession Session;
            public readonly object Reason;

            public SessionTerminateEvent(CaSession session, object reason)
            {
                Session = session;
                Reason = reason;
            }
        }

        /// <summary>
        /// Carries no data; the expiration timer queues it.
        /// </summary>
        protected class ExpireSessionsEvent : FrontendEvent
        {
        }
    }
}
