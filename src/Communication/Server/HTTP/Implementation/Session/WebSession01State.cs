using System;
using Common;
using Communication.Diagnostics;
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;
using Security;

namespace Communication.Server.HTTP.Implementation.Session
{
    /// <summary>
    /// First layer of the web session: the members the later layers share and the event-driven
    /// state machine they change state through.
    /// </summary>
    public abstract class WebSession01State
    {
        private readonly Machine _machine;

        public IWebSessionManager Manager { get; }

        /// <summary>
        /// The current SessionState.
        /// </summary>
        public object State => _machine.State;
        protected bool IsProcessing => _machine.IsProcessing;

        public abstract string ID { get; }
        public abstract byte[] SessionIdentifier { get; set; }
        public abstract object PhysicalAddress { get; }
        public abstract SessionManifest Manifest { get; }
        public abstract object Authentication { get; }
        public abstract string UPN { get; }
        public abstract ISecurityPrincipal HostIdentity { get; }
        public abstract ISecurityPrincipal Principal { get; }
        protected abstract int Sequence { get; }
        protected abstract IWebBrowserSession Session { get; }

        public abstract void SetItem(string key, object value);
        public abstract object GetItem(string key);
        protected abstract void RemoveItems(Func<object, bool> selector);
        protected abstract object LoadItem(string key);
        protected abstract void PersistItem(string key, object item);

        protected abstract void ProcessUpgrade(UpgradeEvent e);
        protected abstract void ProcessUpgradeComplete(UpgradeCompleteEvent e);
        protected abstract void ProcessDowngrade(DowngradeEvent e);
        protected abstract void ProcessSynchronize(SynchronizeEvent e);

        protected WebSession01State(IWebSessionManager manager)
        {
            Manager = manager;
            _machine = new Machine(this);
            AddHandler<ErrorEvent>(ProcessError);
            AddHandler<SynchronizeEvent>(ProcessSynchronize);
        }

        public override string ToString() => $"WebSession#{Sequence}";

        protected void SetState(SessionState snew) => _machine.SetState(snew);
        protected T QueueEvent<T>(T e) where T : SessionEvent { _machine.QueueEvent(e); return e; }
        protected void AddHandler<T>(Action<T> a) => _machine.AddHandler(a);

        public object GetService(Type stype) => GetServiceOverride(stype) ?? Manager?.GetService(stype);

        /// <summary>
        /// The session itself when it is of the asked type; later layers add what they hold.
        /// </summary>
        protected virtual object GetServiceOverride(Type stype) => stype.IsInstanceOfType(this) ? this : null;

        /// <summary>
        /// Accepts the credentials to install; null is refused.
        /// </summary>
        protected virtual object ValidateAuthentication(object authentication) => authentication ?? throw new ArgumentNullException(nameof(authentication), "E2195-19: WEB session authentication required.");

        protected virtual void ProcessError(ErrorEvent e) => Log.Warning("E2161-47: session [{0}] error in state [{1}]:\n{2}", this, State, e.Error.ToSummaryString());

        protected virtual void OnItemChanged(string key, object value) { }

        /// <summary>
        /// Called after each state change, from inside event processing.
        /// </summary>
        protected virtual void OnStateChanged(SessionState sold) { }

        protected virtual void OnTriggerStateChanged() { }

        protected void ReportUnhandledEvent(object e) => Log.Warning("[{0,-30}] unhandled event [{1}] state [{2}].", this, e, State);

        protected void ValidateEventProcessing(bool inside)
        {
            if (IsProcessing != inside)
                throw new InvalidOperationException($"E3094-04: [{this}] must{(inside ? "" : " not")} be in event-processing.");
        }

        protected void Trace(string format, params object[] args)
        {
            if (ClassTrace.IsTraceEnabled(typeof(WebSessionTraceFlag)))
                Log.Debug("[" + ToString() + "] " + format, args);
        }
        protected void Status(string message) => Log.Status("{0}", message);
        protected void Warning(string message, Exception error = null) => Log.CreateWarning().WithHeader(message).WithData(error).Submit();

        private class Machine : EventStateMachine<SessionEvent, SessionState>
        {
            private readonly WebSession01State _parent;

            public Machine(WebSession01State parent) : base(new InitialSessionState()) { _parent = parent; }

            protected override void OnAfterStateChange(SessionState sold, SessionState snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (ClassTrace.IsTraceEnabled(typeof(WebSessionStateTraceFlag)))
                    Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}].", _parent, sold, snew);
                _parent.OnStateChanged(sold);
                _parent.OnTriggerStateChanged();
            }

            protected override void OnAfterEventProcess(SessionEvent e)
            {
                base.OnAfterEventProcess(e);
                if (ClassTrace.IsTraceEnabled(typeof(WebSessionEventsTraceFlag)))
                    Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}].", _parent, State, e);
            }
        }
    }
}
