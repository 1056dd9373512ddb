using System;
using Common;
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;

namespace Communication.Server.HTTP.Implementation.Session
{
    /// <summary>
    /// Layer for the session's lifetime: creation and expiration times, holds that keep it alive,
    /// and the manager's expire and unload requests.
    /// </summary>
    public abstract class WebSession03LifeCycle : WebSession01State
    {
        private readonly object _holdlock = new object();
        private int _holds;
        private DateTime _expiration;

        public DateTime CreationTime { get; } = DateTime.UtcNow;
        public DateTime ExpirationTime { get { lock (_holdlock) return _expiration; } }
        public bool IsAnonymous => !(State is AuthenticatedSessionState);

        protected WebSession03LifeCycle(IWebSessionManager manager)
            : base(manager)
        {
            _expiration = CreationTime.AddSeconds(manager?.SessionIdleTimeout ?? 0);

            AddHandler<ExpiredEvent>(ProcessExpired);
            AddHandler<UnloadEvent>(ProcessUnload);
            AddHandler<PersistErrorEvent>(ProcessPersistError);
        }

        /// <summary>
        /// Moves the expiration time on by ttl seconds from now, never back.
        /// </summary>
        public void IncrementTtl(double ttl)
        {
            lock (_holdlock)
            {
                var t = DateTime.UtcNow.AddSeconds(ttl);
                if (_expiration < t)
                {
                    _expiration = t;
                    ((IWebBrowserSession)this).ExpirationChanged = true;
                }
            }
        }

        /// <summary>
        /// While a hold is out the session does not expire; releasing the last one starts a new
        /// idle period.
        /// </summary>
        public IWebBrowserSessionHold AcquireHold()
        {
            lock (_holdlock) _holds++;
            return new Hold(this);
        }
        public void ReleaseHold(IWebBrowserSessionHold hold)
        {
            if (!(hold is Hold h) || h.Session != this)
                throw new ArgumentException("E2860-03: WEB session hold does not belong to this session.");
            lock (_holdlock)
            {
                if (h.Released) return;
                h.Released = true;
                _holds--;
            }
            if (_holds == 0) IncrementTtl(Manager?.SessionIdleTimeout ?? 0);
        }

        private void ProcessExpired(ExpiredEvent e)
        {
            bool expired;
            lock (_holdlock) expired = _holds == 0 && _expiration <= DateTime.UtcNow && !(Manager?.DisableExpiration ?? false);
            if (expired)
            {
                Trace("expired.");
                SetState(new UnloadedSessionState());
            }
        }
        private void ProcessUnload(UnloadEvent e)
        {
            Trace("unloaded.");
            SetState(new UnloadedSessionState());
        }
        private void ProcessPersistError(PersistErrorEvent e)
        {
            Warning("W2860-05: WEB session [" + this + "] could not be persisted:\n" + e.Error.ToSummaryString(), e.Error);
        }

        private class Hold : IWebBrowserSessionHold
        {
            public readonly WebSession03LifeCycle Session;
            public bool Released;
            public Hold(WebSession03LifeCycle session) { Session = session; }
        }
    }
}
