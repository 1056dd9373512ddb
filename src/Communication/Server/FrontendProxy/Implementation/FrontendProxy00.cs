/*
 * Root of the frontend proxy's layered classes. It declares the callbacks that listeners and
 * sessions use, and the state, scheduler and protocol parsing that later layers supply. It also
 * holds shared logging helpers. The other partial files add the event and state types.
 */
using Common;
using Communication.Diagnostics;
using Communication.Server.FrontendProxy.Abstract;
using System;
using CaSession = Communication.Server.FrontendProxy.Abstract.Session;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract partial class FrontendProxy00 : IProxyCallback
    {
        /// <summary>
        /// Delay passed to the scheduler between session expiration sweeps.
        /// </summary>
        protected const double SessionCheckInterval = 3.3;

        protected abstract IProxyProtocol ParseProtocol(object argument);

        protected abstract StateBase State { get; }

        protected abstract TimerScheduler Scheduler { get; }

        public abstract CaSession LookupSession(Listener listener, object sender, Func<Listener, object, CaSession> factory);

        public abstract void ReportSession(CaSession session, BufferDirection which, bool pending);
        public abstract void TerminateSession(CaSession session, object reason, Exception error);

        protected abstract IProxyProtocol ParseProtocolString(string text);

        /// <summary>
        /// Both flags are read from ClassTrace on every access and are not cached.
        /// </summary>
        protected bool Verbose { get { return ClassTrace.IsTraceEnabled(typeof(FrontendVerboseTraceFlag)); } }
        protected bool ShowEvents { get { return ClassTrace.IsTraceEnabled(typeof(FrontendEventsTraceFlag)); } }

        public override string ToString()
        {
            return GetType().Name;
        }

        protected void Trace(string message)
        {
            if (Verbose)
            {
                Log.Debug("[{0,-30}] {1}", this, message);
            }
        }

        protected void Warning(string message)
        {
            Log.Warning("[{0,-30}] {1}", this, message);
        }

        /// <summary>
        /// When set, state changes are logged even if event tracing is off.
        /// </summary>
        protected bool ShowState = false;
    }
}
