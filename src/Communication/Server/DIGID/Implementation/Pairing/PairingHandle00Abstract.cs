/*
 * Implements the shared base of an identity pairing handle as a state machine driven by events.
 * Nested StateBase subclasses each report an OpenIdentityStatusCode, and the nested event classes
 * each carry the arguments of one request or one outcome. Most event classes have a matching
 * abstract Process method, but SwitchToStateEvent, CompleteWorkEvent and ErrorEvent have none
 * here. The public requests, such as AcceptorInquiry, PasswordVerify and ActivateConfirm, are
 * abstract as well, so turning a call into an event and choosing its handler is up to the derived
 * class. This base itself adds the support flags, logging helpers gated by trace flags, and the
 * warning for unhandled events.
 */
using System;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Security;
using Security;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Principal;
using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Diagnostics;
using Communication.Server.DIGID.Messages;
using Security.OAuth;
using Common;
using Common.Logging;
using Common.Data;

namespace Communication.Server.DIGID.Implementation.Pairing
{
    internal abstract partial class PairingHandle00Abstract :
        Handle,
        Abstract.IOpenIdentityPairingHandle,
        IPairingHandle
    {
        #region States

        /// <summary>
        /// Base of every pairing state: each subclass fixes its status through Code, and ToString
        /// returns the bare type name, so log lines show, for example, "Failed" instead of the
        /// nested full name.
        /// </summary>
        protected abstract class StateBase
        {
            public override string ToString()
            {
                return GetType().Name;
            }
            public abstract OpenIdentityStatusCode Code { get; }
        }

        protected class Initial : StateBase
        {
            public override OpenIdentityStatusCode Code { get { return OpenIdentityStatusCode.initial; } }
        }

        protected sealed class Invitation : StateBase
        {
            public override OpenIdentityStatusCode Code { get { return OpenIdentityStatusCode.invitation; } }
        }

        protected sealed class AcceptorSelection : StateBase
        {
            /// <summary>
            /// ToArray in the constructor takes a snapshot, so later changes to the source sequence
            /// are not seen here; a null sequence makes ToArray throw ArgumentNullException.
            /// </summary>
            public readonly IdentityLocator[] Locators;

            public AcceptorSelection(IEnumerable<IdentityLocator> locators)
            {
                Locators = locators.ToArray();
            }
            public override OpenIdentityStatusCode Code { get { return OpenIdentityStatusCode.acceptorselect; } }
        }

        /// <summary>
        /// Authentication states expose no challenge (null) unless a derived state overrides
        /// Challenge.
        /// </summary>
        protected abstract class Authentication : StateBase
        {
            public virtual object Challenge { get { return null; } }
        }

        /// <summary>
        /// Describes a connection to a remote acceptor: the execution target used to reach it and
        /// its session key. OpenCredential takes one of these.
        /// </summary>
        protected interface IAcceptorConnection
        {
            IExecutionTarget Remote { get; }
            string SessionKey { get; }
        }

        protected interface IAcceptorSelected
        {
            OpenIdentityPrincipalInfo Info { get; }
        }

        /// <summary>
        /// Marker with no members, implemented by both ready states, so a type test on it matches
        /// local and remote acceptors alike.
        /// </summary>
        protected interface IAcceptorReady
        {
        }

        /// <summary>
        /// Remote acceptor ready state: it stores no connection data of its own and forwards Remote
        /// and SessionKey to the state it was built from.
        /// </summary>
        protected class AcceptorReady : StateBase, IAcceptorConnection, IAcceptorReady, IAcceptorSelected
        {
            public IExecutionTarget Remote { get { return _connection.Remote; } }
            public string SessionKey { get { return _connection.SessionKey; } }

            private IAcceptorConnection _connection;
            public override OpenIdentityStatusCode Code { get { return OpenIdentityStatusCode.acceptorready; } }
            public OpenIdentityPrincipalInfo Info { get; private set; }

            /// <summary>
            /// Rejects null info and any previous state that is not an IAcceptorConnection, so only
            /// a connected state can lead here; passing a Failed state, for example, throws
            /// ArgumentException.
            /// </summary>
            public AcceptorReady(OpenIdentityPrincipalInfo info, StateBase state)
            {
                Info = info ?? throw new ArgumentNullException();
                _connection = state as IAcceptorConnection ??
                    throw new ArgumentException("E2160-24: acceptor connection required.");
            }
        }

        /// <summary>
        /// Ready state for a local principal; its Code equals AcceptorReady's, so only the type
        /// tells a local acceptor from a remote one.
        /// </summary>
        protected class LocalAcceptorReady : StateBase, IAcceptorReady, IAcceptorSelected
        {
            public override OpenIdentityStatusCode Code { get { return OpenIdentityStatusCode.acceptorready; } }
            public IPrincipalHandle Principal { get; private set; }
            /// <summary>
            /// Builds a new info object on every read, with only Identifier set from
            /// Principal.Name; the constructor does not check principal for null, so a null
            /// principal fails at this read instead.
            /// </summary>
            public OpenIdentityPrincipalInfo Info
            {
                get
                {
                    return new OpenIdentityPrincipalInfo
                    {
                        Identifier = Principal.Name,
                    };
                }
            }
            public LocalAcceptorReady(IPrincipalHandle principal)
            {
                Principal = principal;
            }
        }
        /// <summary>
        /// Keeps the exception given at construction and reports the failed code.
        /// </summary>
        protected class Failed : StateBase
        {
            public Exception Error { get; private set; }
            public override OpenIdentityStatusCode Code { get { return OpenIdentityStatusCode.failed; } }

            public Failed(Exception error)
            {
                Error = error;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Plain events, which unlike the ones below do not derive from WaitableEvent; ToString
        /// gives the short type name for log lines.
        /// </summary>
        protected abstract class PairingEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        protected abstract class PairingWaitableEvent : WaitableEvent
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        protected class QueryStatusEvent : PairingWaitableEvent
        {
            /// <summary>
            /// The only event field that is not readonly, and the class has no constructor, so the
            /// result is filled in after the event is created.
            /// </summary>
            public OpenIdentityStatusResult Result;
        }

        protected class ServiceResolverEvent : PairingWaitableEvent
        {
            public readonly IPairingLocationResolver Resolver;

            public ServiceResolverEvent(IPairingLocationResolver resolver)
            {
                Resolver = resolver;
            }
        }

        protected class AcceptorInquiryEvent : PairingWaitableEvent
        {
            public readonly string IdentifierOrLocator;

            public AcceptorInquiryEvent(string argument)
            {
                IdentifierOrLocator = argument;
            }
        }

        protected class AcceptorSelectEvent : PairingWaitableEvent
        {
            public readonly object Selector;

            public AcceptorSelectEvent(object selector)
            {
                Selector = selector;
            }
        }

        protected class AcceptorTokenEvent : PairingWaitableEvent
        {
            public readonly object Authentication;

            public AcceptorTokenEvent(object authentication)
            {
                Authentication = authentication;
            }
        }

        protected class PasswordChallengeEvent : PairingWaitableEvent
        {
            public readonly object Commitment;
            public readonly object Purpose;

            public PasswordChallengeEvent(object c, object p)
            {
                Commitment = c;
                Purpose = p;
            }
        }

        protected class PasswordVerifyEvent : PairingWaitableEvent
        {
            public readonly object Verifier;

            public PasswordVerifyEvent(object verifier)
            {
                Verifier = verifier;
            }
        }

        protected class TokenVerifyEvent : PairingWaitableEvent
        {

        }

        /// <summary>
        /// Derives from neither event base; it pairs the TokenVerifyEvent it answers with the
        /// result of opening the credential.
        /// </summary>
        protected class TokenAcceptedEvent
        {
            public readonly TokenVerifyEvent E;
            public readonly CredentialOpenResult Result;
            public TokenAcceptedEvent(TokenVerifyEvent e, CredentialOpenResult result)
            {
                E = e;
                Result = result;
            }
        }

        /// <summary>
        /// Pairs the PasswordVerifyEvent being answered with the result of opening the credential.
        /// </summary>
        protected class PasswordAcceptedEvent : PairingEvent
        {
            public readonly PasswordVerifyEvent Previous;
            public readonly CredentialOpenResult Result;

            public PasswordAcceptedEvent(PasswordVerifyEvent previous, CredentialOpenResult result)
            {
                Previous = previous;
                Result = result;
            }
        }
        protected class ActivateOptionsEvent : PairingWaitableEvent
        {

        }

        protected class ActivateBeginEvent : PairingWaitableEvent
        {
            public readonly object Argument;

            public ActivateBeginEvent(object argument)
            {
                Argument = argument;
            }
        }

        protected class ActivateConfirmEvent : PairingWaitableEvent
        {
            public readonly object Argument;

            public ActivateConfirmEvent(object argument)
            {
                Argument = argument;
            }
        }

        protected class SessionCommitmentEvent : PairingWaitableEvent
        {

        }

        protected class UserIndicationsEvent : PairingEvent
        {
            public readonly object[] Indications;

            /// <summary>
            /// With params, a call with no arguments gives an empty array, but a single explicit
            /// null argument leaves Indications null.
            /// </summary>
            public UserIndicationsEvent(params object[] arguments)
            {
                Indications = arguments;
            }
        }

        /// <summary>
        /// Carries the state to switch to; this class declares no Process method that takes it.
        /// </summary>
        protected class SwitchToStateEvent : PairingEvent
        {
            public readonly StateBase SNew;

            public SwitchToStateEvent(StateBase snew)
            {
                SNew = snew;
            }
        }

        protected class AcceptorReadyToCommitEvent : PairingEvent
        {
            public readonly OpenIdentityPrincipalInfo Info;

            public AcceptorReadyToCommitEvent(OpenIdentityPrincipalInfo info)
            {
                Info = info;
            }
        }

        protected class AcceptorResetEvent : PairingEvent
        {

        }

        /// <summary>
        /// Ties a waitable event to an exception; like ErrorEvent and SwitchToStateEvent, it has no
        /// matching abstract Process method here.
        /// </summary>
        protected class CompleteWorkEvent : PairingEvent
        {
            public readonly WaitableEvent E;
            public readonly Exception Error;

            public CompleteWorkEvent(WaitableEvent e, Exception error)
            {
                E = e;
                Error = error;
            }
        }

        protected class ErrorEvent : PairingEvent
        {
            public readonly Exception Error;
            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        #endregion

        public string DeviceCID { get; set; }
        public string ServiceName { get; set; }
        public abstract OpenIdentityPrincipalInfo Acceptor { get; }
        /// <summary>
        /// ReportUnhandledEvent reads State for its log line, so a derived class must return a
        /// state whose ToString is meaningful.
        /// </summary>
        protected abstract StateBase State { get; }
        protected abstract OpenIdentityStatusCode StatusCode { get; }
        public abstract OpenIdentityInvitation Inviter { get; }
        protected abstract IdentityPairingSessionResult PairingResult { get; }
        protected abstract IEnumerable<OpenIdentityProviderProposal> ProviderProposals { get; }

        /// <summary>
        /// Both local and remote identities are reported as supported unconditionally.
        /// </summary>
        public bool IsLocalIdentitySupported { get { return true; } }
        public bool IsRemoteIdentitySupported { get { return true; } }

        public abstract string RedirectURI { get; set; }
        /// <summary>
        /// OriginalURI is a plain stored property, while RedirectURI, InternalTokenURI and
        /// UserState are left to the derived class.
        /// </summary>
        public string OriginalURI { get; set; }
        public abstract string InternalTokenURI { get; }
        public abstract string UserState { get; set; }
        protected abstract void ProcessQueryStatus(QueryStatusEvent e);
        protected abstract void ProcessServiceResolver(ServiceResolverEvent e);
        protected abstract void ProcessAcceptorInquiry(AcceptorInquiryEvent e);
        protected abstract void ProcessAcceptorToken(AcceptorTokenEvent e);
        protected abstract void ProcessAcceptorSelect(AcceptorSelectEvent e);
        protected abstract void ProcessAcceptorReadyToCommit(AcceptorReadyToCommitEvent e);
        protected abstract void ProcessAcceptorReset(AcceptorResetEvent e);
        protected abstract void ProcessPasswordChallenge(PasswordChallengeEvent e);
        protected abstract void ProcessPasswordVerify(PasswordVerifyEvent e);
        protected abstract void ProcessPasswordAccepted(PasswordAcceptedEvent e);
        protected abstract void ProcessTokenVerify(TokenVerifyEvent e);
        protected abstract void ProcessTokenAccepted(TokenAcceptedEvent e);
        protected abstract void ProcessUserIndications(UserIndicationsEvent e);
        protected abstract void ProcessActivateOptions(ActivateOptionsEvent e);
        protected abstract void ProcessActivateBegin(ActivateBeginEvent e);
        protected abstract void ProcessActivateConfirm(ActivateConfirmEvent e);
        protected abstract void ProcessSessionCommitment(SessionCommitmentEvent e);
        public abstract object GetStatus(object kind = null);
        public abstract void ServiceApplyResolver(IPairingLocationResolver resolver);
        public abstract void AcceptorInquiry(string identifierorlocator);
        public abstract void AcceptorReset();
        public abstract void AcceptorSelect(object selector);
        public abstract void AcceptorToken(object authentication);
        /// <summary>
        /// Takes an IAcceptorConnection, which among the states here only AcceptorReady implements,
        /// so a credential is opened over a remote acceptor's target and session key.
        /// </summary>
        protected abstract CredentialOpenResult OpenCredential(IAcceptorConnection connection, CredentialOpenParameter parameter);
        public abstract void PasswordChallenge(object commitment, object purpose);
        public abstract void PasswordVerify(object verifier);
        public abstract void ActivateOptions();
        public abstract void ActivateRequest(string argument);
        public abstract void ActivateConfirm(string argument);
        public abstract void SessionCommitment();
        public abstract void VerifyToken();
        protected abstract string ValidateRedirectURI();
        protected abstract void RegisterOpenIDProvider(object argument);
        protected abstract object GetDelegatedAuthentication();

        /// <summary>
        /// Passes the execution target to the Handle base; no state is set up here.
        /// </summary>
        protected PairingHandle00Abstract(IExecutionTarget et) : base(et)
        {
        }

        #region Tracing

        /// <summary>
        /// Each flag asks ClassTrace on every read, using its own trace flag type; nothing is
        /// cached in the handle.
        /// </summary>
        protected bool ShowEvents { get { return ClassTrace.IsTraceEnabled(typeof(PairingHandleEventsTraceFlag)); } }
        protected bool ShowState { get { return ClassTrace.IsTraceEnabled(typeof(PairingHandleStateTraceFlag)); } }
        protected bool ShowVerbose { get { return ClassTrace.IsTraceEnabled(typeof(PairingHandleVerboseTraceFlag)); } }
        protected bool ShowWarnings { get { return ClassTrace.IsTraceEnabled(typeof(PairingHandleWarningsTraceFlag)); } }

        /// <summary>
        /// Verbose trace: logged only while the verbose flag is on.
        /// </summary>
        protected void Trace(string message, params object[] data)
        {
            Trace(ShowVerbose, message, data);
        }
        /// <summary>
        /// The header puts the handle's ToString, left-aligned in 30 characters, in brackets before
        /// the message.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateDebug().WithHeader(string.Format("[{0,-30}] {1}", this, message)).WithData(data).Submit();
        }

        protected void Warning(string message, params object[] data)
        {
            Warning(ShowWarnings, message, data);
        }
        /// <summary>
        /// Unlike Trace, the warning header holds only the message, with no handle name in front.
        /// </summary>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning().WithHeader(message).WithData(data).Submit();
        }

        #endregion

        /// <summary>
        /// Logs through Log.Warning without checking ShowWarnings, naming the handle, the current
        /// State and the event; both event bases print the short type name.
        /// </summary>
        protected void ReportUnhandledEvent(object e)
        {
            Log.Warning("[{0}] state [{1}] event [{2}] unhandled.", this, State, e);
        }
    }

}
