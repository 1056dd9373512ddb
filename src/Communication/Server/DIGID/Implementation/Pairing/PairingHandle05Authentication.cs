/*
 * Runs the authentication phase of a pairing handle as an event-driven state machine. Selecting an
 * acceptor enters AuthenticationStarting, and that state change starts background work that opens
 * either a local identity or a hosted or remote one. For a hosted or remote identity, endpoints
 * are tried one at a time through connect and no-connect events. When a host connects and answers
 * the initial credential open with a password-or-activation status, the phase moves to
 * AuthenticationPassword. From there, challenge, verify, token and activation requests each run on
 * a new Task that calls OpenCredential with the stored session key, then queue a CompleteWorkEvent
 * so the original event is completed on the event-processing path. The state objects chain through
 * their Previous fields to share the remote target and the session key.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Configuration.InterfaceTypeSets;
using QUASADEX.Extensions;
using QUASADEX.Converter;
using QUASADEX.Interfaces.Converter;
using Common;
using Communication.Server.DIGID.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CMDIG=Communication.Server.DIGID.Commands;
using CMPIN=Communication.Interfaces;

namespace Communication.Server.DIGID.Implementation.Pairing
{
    /// <summary>
    /// Authentication phase became engaged when the pairing target has selected
    /// an acceptor and signalled this to the handle. The phase may immediately
    /// complete if the target denotes a local identity. But for remote this will
    /// result in a passsword challenge and subsequently a number of possible
    /// paths follow depending upon the response (or lack thereof). The phase
    /// can complete with an activation at the close of the phase, or with a
    /// failure.
    /// 
    /// Note that the state-start of this phase is in fact modelled by the
    /// AuthenticationStarting object.
    /// </summary>

    internal abstract class PairingHandle05Authentication : PairingHandle04Acceptor
    {
        /// <summary>
        /// Registers handlers for the phase's private events. Without them, the events that
        /// background work queues through QueueEvent would have no handler here.
        /// </summary>
        protected PairingHandle05Authentication(IExecutionTarget et) : base(et)
        {
            this.AddHandler<LocalIdentityEvent>(ProcessLocalIdentity);
            this.AddHandler<HostedIdentityConnectEvent>(ProcessHostedIdentityConnect);
            this.AddHandler<HostedIdentityNoConnectEvent>(ProcessHostedIdentityNoConnect);
            this.AddHandler<RemoteHostConnectedEvent>(ProcessRemoteHostConnected);
            this.AddHandler<CredentialOpenResultEvent>(ProcessCredentialOpenResult);
            this.AddHandler<CompleteWorkEvent>(ProcessCompleteWork);
        }

        /// <summary>
        /// Accepted only in AcceptorSelection. On a match the event is not completed here: it
        /// becomes the Trigger of the new AuthenticationStarting state and is completed later, when
        /// that state is left or when starting work fails.
        /// </summary>
        protected override void ProcessAcceptorSelect(AcceptorSelectEvent e)
        {
            Exception error = null;
            IdentityLocator locator;
            bool processing = false;
            try {
                if (State is AcceptorSelection asel) {
                    if (TryMatchLocator(asel.Locators, e.Selector, out locator)) {
                        SetState(new AuthenticationStarting(e,locator));
                        processing = true;
                    }
                    else throw new ArgumentException($"E2158-01: given selector did not match any identity locator.");
                }
                else throw new InvalidOperationException($"E2108-09: unable to start authentication in state [{State}], please select an acceptor first.");
            }
            catch (Exception x) { error = x; }
            // processing is false only after an exception, so an event that is not handed on is
            // always completed with a non-null error.
            if (!processing) e.Complete(error);
        }

        protected override void ProcessPasswordChallenge(PasswordChallengeEvent e)
        {
            // The state is captured when the event is dispatched, and the work runs off the event
            // path. The event is completed later through CompleteWorkEvent in ProcessCompleteWork,
            // not here.
            if (State is AuthenticationPassword state) new Task(() => CredentialChallengeWork(state,e)).Start();
            else e.Complete(new InvalidOperationException($"E2110-10: unable to challenge in state [{State}]."));
        }

        protected override void ProcessPasswordVerify(PasswordVerifyEvent e)
        {
            if (State is AuthenticationPassword state) new Task(() => PasswordVerifyWork(state,e)).Start();
            else e.Complete(new InvalidOperationException($"E2110-11: unable to verify password in state [{State}]."));
        }

        /// <summary>
        /// The accepted event is queued by PasswordVerifyWork. Its credential result is turned into
        /// acceptor info and queued as ready to commit, but only while the password state is still
        /// current.
        /// </summary>
        protected override void ProcessPasswordAccepted(PasswordAcceptedEvent e)
        {
            if (State is AuthenticationPassword state) ValidateAcceptorInfo(e.Result);
            else ReportUnhandledEvent(e);
        }
        
        /// <summary>
        /// Same as the password case, for results queued by TokenVerifyWork.
        /// </summary>
        protected override void ProcessTokenAccepted(TokenAcceptedEvent e)
        {
            if (State is AuthenticationPassword state) ValidateAcceptorInfo(e.Result);
            else ReportUnhandledEvent(e);
        }

        protected override void ProcessTokenVerify(TokenVerifyEvent e)
        {
            Exception error = null;
            bool accepted = false;
            try {
                if (State is AuthenticationPassword state) {
                    // A missing delegated token fails the event at once, before any Task is
                    // started.
                    var token = GetDelegatedAuthentication() ??
                        throw new InvalidOperationException($"E2163-20: authentication token is not available.");
                    new Task(() => TokenVerifyWork(state,e,token)).Start();
                    accepted = true;
                }
                else throw new InvalidOperationException($"E2163-19: unable to verify token in state [{State}].");
            }
            catch (Exception x) {
                error = x;
            }
            // accepted is set only after the Task has started. Every other path completes the
            // event here with the captured error.
            if (!accepted) e.Complete(error);
        }

        protected override void ProcessActivateOptions(ActivateOptionsEvent e)
        {
            if (State is AuthenticationPassword state) new Task(() => ActivationOptionsWork(state,e)).Start();
            else e.Complete(new InvalidOperationException($"E2111-20: unable to activate in state [{State}]."));
        }

        protected override void ProcessActivateBegin(ActivateBeginEvent e)
        {
            if (State is AuthenticationPassword state) new Task(() => ActivateBeginWork(state,e)).Start();
            else e.Complete(new InvalidOperationException($"E2111-25: unable to activate in state [{State}]."));
        }

        protected override void ProcessActivateConfirm(ActivateConfirmEvent e)
        {
            // Confirm needs AuthenticationActivation. ProcessCompleteWork enters that state only
            // after a successful activate-begin, so begin must come before confirm.
            if (State is AuthenticationActivation state) new Task(() => ActivateConfirmWork(state,e)).Start();
            else e.Complete(new InvalidOperationException($"E2111-27: unable to activate in state [{State}]."));
        }

        // This can happen when a local identity has for example been bound and able to answer
        // without initiating any connection session. In this variant the handle can ready itself
        // through to the commit phase. However, since most of these remain free-floating with
        // a meagre processing state-machine at this point, there is no need for an external
        // activation; the handle can proceed to commit by itself.

        private void ProcessLocalIdentity(LocalIdentityEvent e)
        {
            // Only valid while starting. Leaving AuthenticationStarting makes OnStateChanged
            // complete the acceptor-select trigger, which normally succeeds because a local open
            // records no errors.
            if (State is AuthenticationStarting) {
                SetState(new LocalAcceptorReady(e.Principal));
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessHostedIdentityConnect(HostedIdentityConnectEvent e)
        {
            if (State is AuthenticationStarting state) {
                // EPIndex is a cursor into EPList that moves forward once per attempt. With two
                // endpoints, the first event uses index 0 and the second uses index 1. A third
                // event finds 2 == Length and fails the phase, and the recorded connection errors
                // then fail the trigger as an AggregateException.
                if (state.EPIndex < state.EPList.Length) {
                    // The endpoint is read on the event path before the Task starts, so each
                    // attempt uses its own endpoint.
                    var ep = state.EPList[state.EPIndex++];
                    new Task(() => ConnectIdentitySessionWork(ep)).Start();
                }
                else SetState(new AuthenticationFailed(new Exception($"E2109-15: host connection options exhausted.")));
            }
            else ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Failures from both the connect work and the initial credential open arrive here. Each
        /// one is kept in Errors and the next endpoint is tried.
        /// </summary>
        private void ProcessHostedIdentityNoConnect(HostedIdentityNoConnectEvent e)
        {
            if (State is AuthenticationStarting state) {
                state.Errors.Add(e.Error);
                Warning($"E2108-12: pairing [{this}] connection error [{e.Error?.GetType()?.Name}]:",e.Error);
                // True to keep looping try next
                QueueEvent(new HostedIdentityConnectEvent());
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessRemoteHostConnected(RemoteHostConnectedEvent e)
        {
            // Credential open runs on a background task. If it fails, that task queues a
            // no-connect event, so the next endpoint is tried just as for a failed connection.
            if (State is AuthenticationStarting state) new Task(()=>CredentialOpenWork(state, e.Remote)).Start();
            else ReportUnhandledEvent(e);
        }

        private void ProcessCredentialOpenResult(CredentialOpenResultEvent e)
        {
            if (State is AuthenticationStarting state) ValidateInitialCredentialResult(state, e);
            else ReportUnhandledEvent(e);
        }

        private void ProcessCompleteWork(CompleteWorkEvent e)
        {
            // This is the only state change made here: a successful ActivateBegin moves the
            // password state to activation. A failed begin leaves the state as it was, so the
            // begin can be retried.
            if (e.E is ActivateBeginEvent && State is AuthenticationPassword state 
                && e.Error == null) SetState(new AuthenticationActivation(state));
            // Completes the original request with the error caught by the work method, or with
            // null on success.
            e.E.Complete(e.Error);
        }

        protected override void ProcessErrorEvent(ErrorEvent e)
        {
            // An error while starting ends the phase. Entering AuthenticationFailed causes
            // OnStateChanged to fail the trigger with all recorded errors.
            if (State is AuthenticationStarting state) {
                state.Errors.Add(e.Error);
                SetState(new AuthenticationFailed(e.Error));
            }
            else base.ProcessErrorEvent(e);
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold,snew);
            // Entering the starting state is what launches the locator-specific open work.
            if (snew is AuthenticationStarting starting) new Task(()=>InitiateAuthenticationWork(starting)).Start();
            if (sold is AuthenticationStarting) {
                // Clearing here means a failed first endpoint does not fail the trigger once a
                // later endpoint reaches the password state. For example, endpoint 0 fails and
                // endpoint 1 answers with passwordoractivation: one error was recorded, it is
                // cleared, and the trigger completes with null.
                if (snew is AuthenticationPassword) ((AuthenticationStarting)sold).Errors.Clear();
                // Leaving AuthenticationStarting for any state completes the acceptor-select
                // trigger exactly at that transition.
                CompleteAuthentication((AuthenticationStarting)sold);
            }
        }

        private void CompleteAuthentication(AuthenticationStarting state)
        {
            // An empty error list completes the trigger successfully. Any recorded error,
            // including a connection error for one endpoint, makes it fail. Errors are cleared
            // before this when the phase reaches the password state.
            Exception e = !state.Errors.Any() ? null :
                new AggregateException("E2108-13: hosted identity authentication failed.",state.Errors);
            state.Trigger.Complete(e);
        }

        /// <summary>
        /// Runs on the event path. Any failure is queued as an ErrorEvent, which the starting state
        /// records before it moves to AuthenticationFailed.
        /// </summary>
        private void ValidateInitialCredentialResult(AuthenticationStarting state, CredentialOpenResultEvent e)
        {
            bool processing = false;
            try {
                StateBase snew;
                switch (e.R.Code) {
                // passwordoractivation is the only initial status accepted. Every other code fails
                // the phase.
                case CredentialStatusCode.passwordoractivation:
                    snew = new AuthenticationPassword(state,e);
                    processing = true;
                    break;
                default:
                    throw new Exception($"E2109-14: unexpected status code ({e.R.Code}) received in response to credential open request.");
                }
                // Every later OpenCredential call sends this session key, so a blank key is
                // rejected here.
                if (processing && string.IsNullOrWhiteSpace(e.R.SessionKey))
                    throw new Exception($"E2109-30: missing session-key in host response.");
                // User indications are queued before the state switch, so they are queued ahead of
                // the move to the password state.
                QueueEvent(new UserIndicationsEvent(e.R.UserIndications));
                QueueEvent(new SwitchToStateEvent(snew));
            }
            catch (Exception x) { QueueEvent(new ErrorEvent(x)); }
        }

        private void ValidateAcceptorInfo(CredentialOpenResult result)
        {
            // Shared by the accepted-password, accepted-token and accepted-confirm paths to signal
            // that the acceptor is ready to commit.
            QueueEvent(new AcceptorReadyToCommitEvent(ConvertAcceptorInfo(result)));
        }

        /// <summary>
        /// Holds the acceptor-select event as Trigger and collects errors from every attempt.
        /// EPList is set by OpenRemoteIdentity and stays null for a local locator. EPIndex starts
        /// at 0.
        /// </summary>
        protected class AuthenticationStarting : Authentication, IAcceptorSelected
        {
            public readonly WaitableEvent Trigger;
            public readonly IdentityLocator Locator;
            public readonly List<Exception> Errors;
            public override CMDIG.OpenIdentityStatusCode Code => OpenIdentityStatusCode.processing;
            public NetworkEndPointDescriptor[] EPList;
            public int EPIndex;

            public AuthenticationStarting(WaitableEvent e, IdentityLocator locator)
            {
                this.Trigger = e; this.Locator = locator;
                this.Errors = new List<Exception>();
            }
            public OpenIdentityPrincipalInfo Info { get {
                    var info = new OpenIdentityPrincipalInfo();
                    // Name is read with an as-cast, so a locator whose Name is not a string gives
                    // a null Identifier.
                    info.Identifier = Locator.Name as string;
                    return info; } }
        }

        /// <summary>
        /// Keeps the initial credential open result event. Remote and SessionKey are read from it,
        /// so every later credential request goes to the same host with the same session key.
        /// </summary>
        class AuthenticationPassword : Authentication, IAcceptorConnection, IAcceptorSelected
        {
            public readonly CredentialOpenResultEvent E;
            public readonly AuthenticationStarting Previous;
            public override OpenIdentityStatusCode Code => OpenIdentityStatusCode.password;

            private object _challenge;
            public override object Challenge => _challenge;
            public IExecutionTarget Remote => E.Remote;
            public string SessionKey => E.R.SessionKey;
            public OpenIdentityPrincipalInfo Info => Previous.Info;

            public AuthenticationPassword(AuthenticationStarting previous, CredentialOpenResultEvent e) {
                this.E = e; this.Previous = previous;
            }
            /// <summary>
            /// Called from CredentialChallengeWork on a background task. Challenge reflects the
            /// latest successful challenge.
            /// </summary>
            public void SetChallenge(object c) { _challenge = c; }
        }

        /// <summary>
        /// Forwards Remote and SessionKey from the password state, so the confirm request continues
        /// the same credential session.
        /// </summary>
        class AuthenticationActivation : Authentication, IAcceptorConnection
        {
            public readonly AuthenticationPassword Previous;
            public override OpenIdentityStatusCode Code => OpenIdentityStatusCode.confirm;

            public IExecutionTarget Remote => Previous.Remote;
            public string SessionKey => Previous.SessionKey;

            public AuthenticationActivation(AuthenticationPassword previous) {
                Previous = previous;
            }
        }

        /// <summary>
        /// The phase's terminal failure state. Entering it from the starting state fails the
        /// trigger through CompleteAuthentication.
        /// </summary>
        class AuthenticationFailed : Authentication
        {
            public override OpenIdentityStatusCode Code => OpenIdentityStatusCode.failed;
            public Exception Error { get; }
            public AuthenticationFailed(Exception error) { Error = error; }
        }

        /// <summary>
        /// Carries no data. Each time it is handled, the next endpoint in EPList is tried.
        /// </summary>
        class HostedIdentityConnectEvent : PairingEvent
        {
            public HostedIdentityConnectEvent() { }
        }

        class HostedIdentityNoConnectEvent : PairingEvent
        {
            public readonly Exception Error;
            public HostedIdentityNoConnectEvent(Exception error) { Error = error; }
        }

        class RemoteHostConnectedEvent : PairingEvent
        {
            public readonly IExecutionTarget Remote;
            public RemoteHostConnectedEvent(IExecutionTarget remote) { Remote = remote; }
        }

        class CredentialOpenResultEvent : PairingEvent
        {
            public readonly CredentialOpenResult R;
            public readonly IExecutionTarget Remote;
            public CredentialOpenResultEvent(CredentialOpenResult r, IExecutionTarget remote) {
                R = r; Remote = remote;
            }
        }

        class LocalIdentityEvent : PairingEvent
        {
            public readonly QUASADEX.Interfaces.IPrincipalHandle Principal;
            public LocalIdentityEvent(QUASADEX.Interfaces.IPrincipalHandle localprincipal) {
                Principal = localprincipal;
            }
        }
        
        /// <summary>
        /// Dispatches on the locator type. A hosted locator is always attempted, while local and
        /// remote locators are attempted only when that kind is supported. Exceptions complete the
        /// trigger directly instead of going through a state change.
        /// </summary>
        private void InitiateAuthenticationWork(AuthenticationStarting snew)
        {
            ValidateEventProcessing(false);
            try
            {
                var locator = snew.Locator;
                Trace("M4088-11: switch pairing acceptor locator:",ObjectDebugFormatter.ToDebugString(locator));
                if (locator is HostedIdentityLocator hil) OpenRemoteIdentity(snew,hil);
                else if (locator is LocalIdentityLocator ill && IsLocalIdentitySupported) OpenLocalIdentity(ill);
                else if (locator is RemoteIdentityLocator ril && IsRemoteIdentitySupported) OpenRemoteIdentity(snew,ril);
                else throw new NotSupportedException($"E2108-10: pairing acceptor locator [{locator?.GetType()?.Name}] was not supported.");
            }
            catch (Exception x) { snew.Trigger.Complete(x); }
        }

        private void OpenLocalIdentity(LocalIdentityLocator local)
        {
            QUASADEX.Interfaces.IPrincipalHandle opened;
            // The open command executes inside a Setup execution context that is disposed right
            // after the call.
            using (var context = Target.CreateContext(QUASADEX.Interfaces.ExecutionOptions.Setup))
                Target.ExecuteExtract(out opened, new IdentityOpenCommand { Locator = local });
            // The opened local principal is handed on so the handle can ready itself directly.
            QueueEvent(new LocalIdentityEvent(opened));
        }

        private void OpenRemoteIdentity(AuthenticationStarting snew, QUASADEX.Commands.Identity.IdentityLocator locator)
        {
            // An empty endpoint list throws. InitiateAuthenticationWork catches the exception and
            // fails the trigger with it.
            if (!ExtractNetworkEndPoints(locator, out var endpoints))
                throw new ArgumentException($"E2108-11: pairing found no identity service for [{locator.Name}].");
            snew.EPList = endpoints.ToArray();
            // Starts the endpoint loop at index 0, since EPIndex has not moved yet.
            QueueEvent(new HostedIdentityConnectEvent());
        }
        
        private void ConnectIdentitySessionWork(QUASADEX.Commands.NetworkEndPointDescriptor ep)
        {
            try {
                // The locator holds only the identity service specifier and this single endpoint,
                // so each attempt connects to exactly one endpoint.
                var locator = new ServiceLocator();
                locator.AddSpecifier(new IdentityServiceSpecifier());
                locator.AddEndPoint(ep);
                IExecutionTarget remote;
                using (var context = Target.CreateContext(QUASADEX.Interfaces.ExecutionOptions.Setup))
                    remote = Target.ConnectTarget(locator, null, new SessionAuthenticationInterfaceTypeSet());
                QueueEvent(new RemoteHostConnectedEvent(remote));
            }
            catch (Exception x) { QueueEvent(new HostedIdentityNoConnectEvent(x)); }
        }
        
        /// <summary>
        /// The first credential request carries no session key; it identifies the request by name,
        /// service and device instead. Its result supplies the session key that later requests use.
        /// </summary>
        private void CredentialOpenWork(AuthenticationStarting state,IExecutionTarget remote)
        {
            try
            {
                var commandopen = new QUASADEX.Commands.Security.Credentials.CredentialOpenCommand();
                // A direct cast: a non-string Name throws here, and that counts as a failure for
                // this endpoint.
                commandopen.RequestedName = (string)state.Locator.Name;
                commandopen.ServiceName = ServiceName;
                commandopen.DeviceCID = DeviceCID;
                Trace(ShowVerbose,$"M4665-06: pairing open {commandopen.RequestedName.Quote()} ...",
                    ObjectDebugFormatter.ToDebugString(commandopen));    
                QUASADEX.Commands.Security.Credentials.CredentialOpenResult credentialinfo;
                remote.ExecuteExtract(out credentialinfo, commandopen);
                QueueEvent(new CredentialOpenResultEvent(credentialinfo,remote));
            }
            catch (Exception x) { QueueEvent(new HostedIdentityNoConnectEvent(x)); }
        }

        /// <summary>
        /// Shared by every request after the initial open. Each call sends the session key of the
        /// password or activation state and throws if the remote returns no result, so callers
        /// always get a non-null response.
        /// </summary>
        protected override CredentialOpenResult OpenCredential(IAcceptorConnection c, CredentialOpenParameter p)
        {
            var remote = c.Remote;
            var command = new CredentialOpenCommand();
            command.SessionKey = c.SessionKey;
            command.Parameter = p;
            Trace($"M3082-07: open credential command ...",ObjectDebugFormatter.ToDebugString(new { command, Server = remote.URI }));
            var o = remote.Execute(command);
            var r = CommandResultConverter.ExtractResult<QUASADEX.Commands.Security.Credentials.CredentialOpenResult>(o);
            Trace($"M3082-57: open credential result: ",ObjectDebugFormatter.ToDebugString(command));
            if (r == null) throw new InvalidOperationException($"E2957-02: pairing handle credential open command has not returned a result.");
            return r;
        }

        #region Credential Challenge

        /// <summary>
        /// A passwordchallenge status stores the returned authentication data as the state's
        /// Challenge. Any other status fails the challenge event.
        /// </summary>
        private void CredentialChallengeWork(AuthenticationPassword state, PasswordChallengeEvent e)
        {
            Exception error = null;
            try {
                var response = OpenCredential(state,new CredentialPasswordChallengeRequest {
                    Commitment = e.Commitment,
                    Purpose = e.Purpose
                });
                switch (response.Code) {
                case CredentialStatusCode.passwordchallenge:
                    state.SetChallenge(response.AuthenticationData);
                    break;
                default:
                    throw new Exception($"E2109-28: unexpected status {response.Code} from remote.");
                }
            }
            catch (Exception x) { error = x; }
            QueueEvent(new CompleteWorkEvent(e,error));
        }

        #endregion
        #region Credential Verify

        private void PasswordVerifyWork(AuthenticationPassword state, PasswordVerifyEvent e)
        {
            Exception error = null;
            try {
                var response = OpenCredential(state,new CredentialPasswordVerifyRequest {
                    Verifier = e.Verifier
                });
                switch (response.Code) {
                // The password was not accepted yet and another attempt is expected. Only user
                // indications are forwarded, and the verify event still completes without error.
                case CredentialStatusCode.passwordchallenge:
                    QueueEvent(new UserIndicationsEvent(response.UserIndications));
                    break;
                case CredentialStatusCode.accepted:
                    // Queued before CompleteWorkEvent, so the ready-to-commit step is queued
                    // before the verify event completes.
                    QueueEvent(new PasswordAcceptedEvent(e,response));
                    break;
                case CredentialStatusCode.unavailable:
                    throw new NotSupportedException($"E2585-13: password verification unavailable.");
                default:
                    throw new NotSupportedException($"E2110-12: unexpected status {response.Code} from remote.");
                }    
            }
            catch (Exception x) {
                Warning($"W2585-11: PAIR password verification error:",x);
                error = x;
            }
            QueueEvent(new CompleteWorkEvent(e,error));
        }

        #endregion
        #region Token Verify

        /// <summary>
        /// Only an accepted status succeeds. An accepted token follows the same ready-to-commit
        /// path as an accepted password.
        /// </summary>
        private void TokenVerifyWork(AuthenticationPassword state, TokenVerifyEvent e, object authentication)
        {
            Exception error = null;
            try {
                var authinfo = EncodeAuthenticationData(authentication);
                var response = OpenCredential(state, new CredentialTokenVerifyRequest {
                    Authentication = authinfo,
                });
                switch (response.Code) {
                case CredentialStatusCode.accepted:
                    QueueEvent(new TokenAcceptedEvent(e,response));
                    break;
                default:
                    throw new NotSupportedException($"E2110-52: unexpected status {response.Code} from remote.");
                }    
            }
            catch (Exception x) {
                error = x;
            }
            QueueEvent(new CompleteWorkEvent(e,error));
        }

        /// <summary>
        /// Only session-serializable objects can be sent. The serializer returns a MIME type string
        /// and the bytes, and the MIME type is then mapped to the target's content type.
        /// </summary>
        private BinaryContentSpecifier EncodeAuthenticationData(object authentication)
        {
            BinaryContentSpecifier info;
            if (authentication is CMPIN.IWebSessionSerializable) {
                info = new BinaryContentSpecifier();
                string t;
                var serializer = ObjectFactory.GetService<CMPIN.ISessionDataSerializer>();
                serializer.Serialize(authentication,out t,out info.Data);
                info.ContentType = Target.GetContentTypeByMimeType(t);
            }
            else throw new ArgumentException($"E2163-21: pairing handle cannot encode [{authentication}].");
            return info;
        }

        #endregion

        #region Activation Options

        /// <summary>
        /// The response code is not checked here. Only the returned user indications are passed on.
        /// </summary>
        private void ActivationOptionsWork(AuthenticationPassword state, ActivateOptionsEvent e)
        {
            Exception error = null;
            try {
                var response = OpenCredential(state,new CredentialActivateOptionsRequest {
                });
                QueueEvent(new UserIndicationsEvent(response.UserIndications));
            }
            catch (Exception x) {
                error = x;
            }
            QueueEvent(new CompleteWorkEvent(e,error));
        }

        /// <summary>
        /// The response code is not checked here either. Any completion without an exception makes
        /// ProcessCompleteWork move to the activation state.
        /// </summary>
        private void ActivateBeginWork(AuthenticationPassword state, ActivateBeginEvent e)
        {
            Exception error = null;
            try {
                var response = OpenCredential(state,new CredentialActivateBeginRequest {
                    Cryptogram = e.Argument
                });
                QueueEvent(new UserIndicationsEvent(response.UserIndications));
            }
            catch (Exception x) {
                error = x;
            }
            QueueEvent(new CompleteWorkEvent(e,error));
        }

        private void ActivateConfirmWork(AuthenticationActivation state, ActivateConfirmEvent e)
        {
            Exception error = null;
            try {
                var response = OpenCredential(state,new CredentialActivateConfirmRequest {
                    Cryptogram = e.Argument
                });
                // Only an accepted status leads to commit. Any other code is logged as a warning,
                // and the confirm event still completes without error.
                switch (response.Code) {
                case CredentialStatusCode.accepted:
                    ValidateAcceptorInfo(response);
                    break;
                default:
                    Warning($"W2112-55: PAIR activation confirmation request was not accepted ({response.Code}).");
                    break;
                }
                QueueEvent(new UserIndicationsEvent(response.UserIndications));
            }
            catch (Exception x) {
                Common.Log.CreateWarning().WithHeader($"W2754-01: PAIR activation confirmation validation failed [{x.GetType().Name}]:").
                    WithExceptionData(x).Submit();
                error = x;
            }
            QueueEvent(new CompleteWorkEvent(e,error));
       }

        #endregion

        private bool ExtractNetworkEndPoints(IdentityLocator locator, out IEnumerable<NetworkEndPointDescriptor> endpoints)
        {
            // Endpoints are taken only for the identity service specifier. The result is
            // enumerated once by Any here and again by ToArray in OpenRemoteIdentity.
            endpoints = ObjectFactory.GetService<IServiceLocatorConverter>().ExtractEndPoints(locator,new IdentityServiceSpecifier());
            return endpoints.Any();
        }
        
        /// <summary>
        /// Builds a list of criteria that must all match. A null selector adds none, so the first
        /// locator matches, or the match fails when the array is empty. For example, a selector
        /// with Name "a" and no Kind picks the first locator named "a".
        /// </summary>
        private bool TryMatchLocator(QUASADEX.Commands.Identity.IdentityLocator[] locators, object selector, out IdentityLocator locator)
        {
            var criteria = new List<Func<QUASADEX.Commands.Identity.IdentityLocator,bool>>();
            if (selector is Communication.Server.DIGID.Commands.OpenIdentityClientLocator cl) {
                if (cl.Name != null) criteria.Add((l)=>(string)l.Name == cl.Name);
                if (cl.Kind != null) {
                    if (!PartialTypeResolver.TryResolve(cl.Kind,null,out var locatortype))
                        throw new ArgumentException($"E2158-03: locator kind [{cl.Kind}] was unresolved.");
                    // Compares types exactly, so a locator of a derived type does not satisfy the
                    // resolved kind.
                    criteria.Add((l)=>l.GetType()==locatortype);
                }
            }
            else if (selector != null) throw new ArgumentException($"E2158-02: unable to match [{selector}].");

            // Locators are checked in array order, and the first one that satisfies every
            // criterion wins.
            locator = (from e in locators
                where criteria.All(u=>u(e))
                select e).FirstOrDefault();
            return locator != null;
        }
    }
}
