namespace QUASADEX.Security.Implementation.AuthenticationManager
{
    using System.Diagnostics;

    using QUASADEX.Interfaces;
    using QUASADEX.Security.Credentials;
    using Common;

    /// <summary>
    /// Defines the library implementation of the authentication manager.
    /// </summary>
    abstract class AuthenticationManager00Abstract : QUASADEX.Handles.ManagerObject
    {
        /// <summary>
        /// Defines the number of days a credential can be trusted before it's catalog entry is checked for quality.
        /// </summary>
        protected const double CredentialExpirationTime = 5.0;  // Credential is trusted for five-days, then checked.

        protected AuthenticationManager00Abstract(IExecutionTarget et)
            :base(et)
        {
        }

        /// <summary>
        /// The manager identity.
        /// </summary>
        protected abstract IPrincipalHandle ManagerIdentity { get; }

        /// <summary>
        /// Derived classes supply this, typically from their state machine, using the StateBase
        /// defined below.
        /// </summary>
        protected abstract StateBase State { get; }

        #region Common State Machine Objects for State 0-3

        /// <summary>
        /// Defines the common input events.  Both public APIs and interop will process where applicable.
        /// </summary>
        protected class AMEvent
        {
            /// <summary>
            /// Type name only, so event logs show the event kind without its contents.
            /// </summary>
            public override string ToString() => GetType().Name;
        }

        protected class AMWaitableEvent : WaitableEvent
        {
            public override string ToString() => GetType().Name;
        }

        /// <summary>
        /// Defines the map-credential input event.
        /// </summary>
        protected class MapCredentialEvent : AMWaitableEvent
        {
            public readonly CredentialEntry Entry;

            public MapCredentialEvent(CredentialEntry entry)
            {
                Entry = entry;
            }
        }

        /// <summary>
        /// Defines the lookup-credential input event.
        /// </summary>
        protected class LookupCredentialEvent : AMWaitableEvent
        {
            /// <summary>
            /// The requestor's credential username.
            /// </summary>
            public readonly string UserName;
            
            /// <summary>
            /// The requestor of the lookup.
            /// </summary>
            public readonly IPrincipalHandle Requestor;

            /// <summary>
            /// Set by the lookup handler; read only after the wait completes.
            /// </summary>
            public CredentialEntry Result;

            public LookupCredentialEvent(IPrincipalHandle idrequestor, string username)
            {
                UserName = username;
                Requestor = idrequestor;
            }
        }
        /// <summary>
        /// Defines the load success input event.
        /// </summary>
        protected class CredentialLoadedEvent : AMEvent
        {
            public readonly CredentialEntry Entry;

            public CredentialLoadedEvent(CredentialEntry entry)
            {
                Entry = entry;
            }
        }
        /// <summary>
        /// Defines the load failure input event.
        /// </summary>
        protected class CredentialFailedEvent : AMEvent
        {
            /// <summary>
            /// Diagnostic purpose only; the username that failed to load.
            /// </summary>
            public readonly string UserName;
            /// <summary>
            /// The load failure, handed on so waiters can observe it.
            /// </summary>
            public readonly System.Exception Error;

            public CredentialFailedEvent(string username, System.Exception error)
            {
                UserName = username;
                Error = error;
            }
        }

        /// <summary>
        /// Defines the initial state.
        /// </summary>
        protected class Initial : StateBase
        {
        }
        /// <summary>
        /// Defines the abstract state type.
        /// </summary>
        protected abstract class StateBase
        {
            /// <summary>
            /// Logged state names are the type names.
            /// </summary>
            public override string ToString() => this.GetType().Name;
        }
        #endregion
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(Diagnostics.AuthenticationManagerVerboseTraceFlag));
        protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(Diagnostics.AuthenticationManagerWarningsTraceFlag));
        protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(Diagnostics.AuthenticationManagerEventsTraceFlag));
        /// <summary>
        /// Always false, so state changes are shown only when event tracing is on.
        /// </summary>
        protected bool ShowState => false;
        protected abstract bool IsProcessing { get; }

        /// <summary>
        /// The call and its argument are removed entirely from builds without DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void Trace(string message)
        {
            if (Verbose)
                Log.Debug($"[{this}] {{0}}", message);
        }
        /// <summary>
        /// Warnings are emitted only when the warnings trace flag is enabled.
        /// </summary>
        protected void Warning(string message, params object[] data) => Warning(ShowWarnings, message, data);
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning()
                    .WithHeader(message)
                    .WithData(data)
                    .Submit();
        }

        public abstract global::Security.Interfaces.Authentication.IAuthenticationSession Open(object argument, IExecutionTarget etrequesting, IPrincipalHandle idrequestor);

        protected abstract bool IsUserNameEligibleForCatalog(string username);

        protected abstract bool TryGetCredentialEntry(
            IPrincipalHandle idrequestor,
            string username,
            out CredentialEntry entry
            );

        protected abstract void ProcessMapCredential(MapCredentialEvent e);
        protected abstract void ProcessLookupCredential(LookupCredentialEvent e);
    }
}
