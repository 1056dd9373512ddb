/*
 * Exposes the client principal of an authenticated session. It is fetched lazily from the
 * manager's security interface and cached until the session crosses the boundary between
 * authenticated and non-authenticated states, when a fresh lazy value replaces it.
 */
using System;
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;
using Security;

namespace Communication.Server.HTTP.Implementation.Session
{
    public abstract class WebSession05Principal : WebSession04Authentication
    {
        private Lazy<ISecurityPrincipal> _principal;

        public sealed override ISecurityPrincipal Principal => _principal.Value;

        public WebSession05Principal(IWebSessionManager manager)
            : base(manager)
        {
            Reset();
        }

        protected override void OnStateChanged(SessionState sold)
        {
            base.OnStateChanged(sold);

            // switching between blank and authenticated
            if ((sold is AuthenticatedSessionState) != (State is AuthenticatedSessionState))
                Reset();
        }
        protected override object GetServiceOverride(Type stype)
        {
            return
                base.GetServiceOverride(stype) ??
                (stype == typeof(ISecurityPrincipal) && State is AuthenticatedSessionState ? Principal : null);
        }

        private void Reset()
        {
            _principal = new Lazy<ISecurityPrincipal>(GetPrincipal);
        }
        /// <summary>
        /// Runs at most once per Lazy instance, so a null read while not authenticated stays cached
        /// until the next boundary crossing resets it.
        /// </summary>
        private ISecurityPrincipal GetPrincipal()
        {
            return State is AuthenticatedSessionState ? ((ISessionManagerSecurity)Manager).GetClientIdentity(this) : null;
        }
    }
}
