/*
 * Runs authentication upgrades and downgrades as events on the session's event loop. An upgrade
 * request moves the session through Ready into Upgrade state, starts InstallAuthentication on a
 * separate task and parks the request in a waiter queue. That task validates the credential,
 * builds the session authentication data, stores it as the "$authentication" item and queues an
 * UpgradeCompleteEvent back onto the loop, which moves the session to Identified state or, on
 * error, back to Ready. Parked requests are released when the session reaches an idle state,
 * succeeding only if it is authenticated by then. Leaving an authenticated state clears the
 * authentication and removes every session item unless the manager is shutting down.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Communication.Exceptions;
using Communication.Interfaces;
using Communication.Server.Authentication;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;
using Common;
using Security;
using Security.Interfaces.Authentication;

namespace Communication.Server.HTTP.Implementation.Session
{
    public abstract class WebSession04Authentication : WebSession03LifeCycle
    {
        /// <summary>
        /// Holds upgrade requests that arrived while an install was running; they are completed
        /// together, either with the install error in ProcessUpgradeComplete or in OnSessionIdle.
        /// </summary>
        private readonly WaitableEventQueue<UpgradeEvent> _upgradewaiters;
        private ISecurityPrincipal _hostidentity;
        private object _authentication;
        /// <summary>
        /// Errors from the current upgrade round only; ProcessUpgrade clears it and OnSessionIdle
        /// packs it into the failure it reports.
        /// </summary>
        private readonly List<Exception> _upgraderrors = new List<Exception>();

        /// <summary>
        /// Uses the held object if there is one, otherwise the SAD of the current state when that
        /// state is authenticated, otherwise null.
        /// </summary>
        public sealed override object Authentication => _authentication ?? (State as AuthenticatedSessionState)?.SAD;
        public sealed override string UPN => GetAuthenticatedName();
        public sealed override ISecurityPrincipal HostIdentity => _hostidentity;

        public WebSession04Authentication(IWebSessionManager manager)
            : base(manager)
        {
            _upgradewaiters = new WaitableEventQueue<UpgradeEvent>();
            
            AddHandler<UpgradeEvent>(ProcessUpgrade);
            AddHandler<DowngradeEvent>(ProcessDowngrade);
            AddHandler<UpgradeCompleteEvent>(ProcessUpgradeComplete);
        }

        /// <summary>
        /// Falls back to the authentication object when the base offers nothing and the object's
        /// runtime type fits the requested type; for example, asking for typeof(object) while
        /// authenticated returns the authentication whenever the base returns null.
        /// </summary>
        protected override object GetServiceOverride(Type stype)
        {
            return
                base.GetServiceOverride(stype) ??
                (Authentication is {} auth && 
                stype.IsAssignableFrom( auth.GetType() ) ? auth : null);
        }

        protected sealed override void ProcessUpgrade(UpgradeEvent e)
        {
            Exception error = null;
            var waiting = false;

            _upgraderrors.Clear();

            try
            {
                // A new credential on an authenticated session drops it to Ready rather than
                // rejecting it; that state change also runs the downgrade cleanup in
                // OnStateChanged.
                if (State is AuthenticatedSessionState)
                {
                    Log.Restraint("R2270-09: TODO: is compatible credential [{0}] <---> [{1}], downgraded?", Authentication, e.Authentication);

                    SetState(new ReadySessionState());
                }

                if (State is BlankSessionState)
                {
                    SetState(new ReadySessionState());
                }

                // Only Ready or ManifestNotFound start a new install; states such as Initial or
                // LoadPending fall through to the error below.
                if (State is ReadySessionState || State is ManifestNotFoundSessionState)
                {
                    SetState(new UpgradeSessionState());
                    // use the task so that this event loop can end and start loop again to process the UpgradeCompleteEvent
                    new Task(() => InstallAuthentication(e.Authentication)).Start();
                }

                // A request arriving while an install is already running is also parked; its own
                // credential is not installed and it shares the outcome of the install in
                // progress.
                if (State is UpgradeSessionState)
                {
                    _upgradewaiters.Enqueue(e);
                    waiting = true;
                }
                else if (State is AuthenticatedSessionState)
                {
                    throw new InvalidOperationException("E2164-12: WEB session already authenticated.");
                }
                else
                {
                    throw new InvalidOperationException("E2164-13: WEB session [" + this + "] cannot upgrade in [" + State + "].");
                }
            }
            catch (Exception ex)
            {
                error = ex;
                _upgraderrors.Add(error);
            }

            // Parked requests are completed later; every other request completes now, with null on
            // success or the caught exception.
            if (!waiting)
            {
                e.Complete(error);
            }
        }
        /// <summary>
        /// Acts only while in Upgrade state. On success the parked requests are not completed here
        /// but are left for OnSessionIdle when the new state is idle.
        /// </summary>
        protected override void ProcessUpgradeComplete(UpgradeCompleteEvent e)
        {
            var upgrade = State as UpgradeSessionState;

            if (upgrade != null)
            {
                if (e.Error != null)
                {
                    SetState(new ReadySessionState());
                    // Fails every parked request with the install's error.
                    _upgradewaiters.Complete(e.Error);
                }
                else
                {
                    SetState(new IdentifiedSessionState(e.SAD));
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        /// <summary>
        /// Authenticated goes back to Ready, an already Ready session succeeds without change, and
        /// any other state completes the event with an InvalidOperationException.
        /// </summary>
        protected override void ProcessDowngrade(DowngradeEvent e)
        {
            Exception error = null;
            try
            {
                if (State is AuthenticatedSessionState)
                {
                    SetState(new ReadySessionState());
                }
                else if (!(State is ReadySessionState)) // not necessarily an error
                {
                    throw new InvalidOperationException("E2196-21: downgrade request was not processed in state [" + State + "].");
                }

            }
            catch (Exception ex)
            {
                error = ex;
            }
            e.Complete(error);
        }
        protected override void ProcessError(ErrorEvent e)
        {
            // An error during an upgrade is logged and returns the session to Ready instead of
            // taking the base error path.
            if (State is UpgradeSessionState)
            {
                var token = (UpgradeSessionState)State;

                Log.Warning("E2161-46: session [{0}] error in state [{1}]:\n{2}", this, State, e.Error.ToSummaryString());
                SetState(new ReadySessionState());
            }
            else
                base.ProcessError(e);
        }

        /// <summary>
        /// Runs on a task outside the event loop. Whether it succeeds or fails, it ends by queuing
        /// exactly one UpgradeCompleteEvent, carrying a null SAD and an error on failure.
        /// </summary>
        private void InstallAuthentication(object authentication)
        {
            SessionAuthenticationData sad = null;
            ISecurityPrincipal client;
            ISecurityPrincipal agent = null;
            Exception error = null;

            string fail;

            try
            {
                // A procedure wrapper is unwrapped so validation sees the inner credential value.
                if (authentication is WebAuthenticationProcedure wap)
                {
                    authentication = wap.Value;
                }

                Trace("validating authentication ...");
                authentication = ValidateAuthentication(authentication);

                Trace("validating remote ...");
                if (authentication is IAuthenticationContextCredentials cred)
                {
                    client = cred.Remote;
                    agent = cred.Interactor;
                    // The host identity is recorded here, before the SAD is built, so it stays set
                    // even if a later step throws.
                    _hostidentity = cred.Local;
                }

                sad = SessionAuthenticationDataFactory.CreateFrom(authentication);
                // Storing the SAD as a session item sends it through OnItemChanged, which persists
                // it through the manager.
                SetItem("$authentication", sad);

                // For example: session <id> authenticated "name" key <key> delegate "agent". The
                // key and delegate parts appear only when present.
                var text = "session " + SessionIdentifier.To7String() + " authenticated " + sad.UPN.Quote();
                if (sad.KeyID != null)
                    text += " key " + sad.KeyID.To7String();
                if (agent != null)
                    text += " delegate " + agent.Name.Quote();
                text += ".";

                Status("M2195-21: " + text);
            }

            catch (Exception ex)
            {
                fail = "WEB session " + SessionIdentifier.To7String() + " was unable to install authentication [" + authentication + "]";
                Warning("W2195-03: " + fail + ":\n" + ex.ToSummaryString(), ex);

                // The wrapped exception reaches the parked requests through
                // ProcessUpgradeComplete.
                error = new ApplicationException(fail + ".", ex);
            }

            QueueEvent(new UpgradeCompleteEvent(sad, error));
        }

        /// <summary>
        /// The base runs first, then the idle check releases waiters, then the downgrade cleanup
        /// runs if an authenticated state was left.
        /// </summary>
        protected override void OnStateChanged(SessionState sold)
        {
            base.OnStateChanged(sold);

            if (State is IIdleSessionState)
            {
                OnSessionIdle();
            }

            if (sold is AuthenticatedSessionState)
            {
                if (!Manager.IsShutdownInProgress) // downgrade on shutdown irrelevant.
                {
                    OnDowngrade();
                }
            }
        }
        private void OnSessionIdle()
        {
            // Success only if the session ended authenticated; otherwise one exception carries
            // every error collected this round.
            Exception e = State is AuthenticatedSessionState ? 
                null : 
                new WebSessionAuthenticationException("E2195-17: web session upgrade unsuccessful.", _upgraderrors.ToArray());

            _upgradewaiters.Complete(e);
        }
        private void OnDowngrade()
        {
            _authentication = null;
            // The selector accepts every value, so all items are dropped.
            RemoveItems(ShouldBeRemovedOnDowngrade);
        }
        private bool ShouldBeRemovedOnDowngrade(object arg)
        {
            return true;
        }
        private string GetAuthenticatedName()
        {
            return State is AuthenticatedSessionState auth ? auth.SAD.UPN : null;
        }
    }
}
