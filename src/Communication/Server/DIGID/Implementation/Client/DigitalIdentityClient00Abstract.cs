using QUASADEX;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using Common;
using Communication.Interfaces;
using Security;
using Security.Interfaces.Authentication;
using Security.Interfaces.Passwords;
using Security.P4989;
using Security.Passwords;
using System;
using System.Linq;
using System.Numerics;
using System.Security;

//
// The implementation of the quasadex device identity library and connection client for pairing.
//
namespace Communication.Server.DIGID.Implementation.Client
{
    //
    // Provides the core functionality for the DigitalIdentityClient library used as component of the device identity for digital identity.
    //
    // This class facilitates the process fo establishing a Channel for Pairing/DigitalIdentity as the invite party.
    // The process of establishing session requires the following:
    //
    // Establishment in outbound direction:
    //
    // - Perform Establishment transaction:
    //   - Pairing process 1 :
    //     - Server sends a Invitation(partial), possily including a token (EncryptedDataArrayToken)
    //     - Client sends Invitation(accept) with one or more network locators in a token. Client record necessary information to be able to resume the session.
    //     - Server accept options and sends Acceptor Token to be used for the 2nd process.
    //     - If the Acceptor Token is a HTTP service address, the data flows to SAD Handling.
    //   - SAD Handling:
    //     On SAD exchange direction of flow may be reversed. In this case the server (Client in 2nd process) must be able to read data.
    //     Session Authentication can be used by an OpenID provider to authenticate session creation. Give a HTTP URI it will result in SAD.
    // 
    // Upon completion of the session, the session mechanics provide a session.
    // Session is exchanged by the session-provider (DigitalIdentityClient library).
    //
    // Establishment in inbound direction:
    //
    // - Perform Establishment transaction:
    //   - Pairing process 1 :
    //     - Server sends a Invitation(partial), possily including a token (EncryptedDataArrayToken)
    //     - Client sends Invitation(accept) with one or more network locators, including "resid:more"
    //     - Server resident accessor sends ResumeInvitation with proper deviceName
    //     - Client sends (automatically) Invitation(accept).
    //
    // Session is exchanged by the session-provider (DigitalIdentityClient library). 
    //
    // It is expected that multiple DigitalIdentityClient libraries (including CCS) will be
    // active at the same time. Only one runner will acquire the scanner and control the identity.
    //
    // LOCAL SERVER & PAIRING
    //
    // The pairing mechanic is based on P4661 HTTP/TLS store-and-forward service which is provided
    // by local pairing server. That server supports PURE_45 / HTTP/TLS pairing only.
    // Pairing for P5389-45D binary method is planned but unsupported at this time.
    //
    internal abstract class DigitalIdentityClient00Abstract : Handle, IAuthenticationCredentialSession, IAuthenticationSession, IServiceProvider
    {
        // The usable span of the activation window, in seconds.
        protected const double ActivationTimeout = 300;

        // The valid size of the octetstring used to represent the hexadecimal value of P4989 versifiers & commitments.
        protected const int FieldElementBytes = 32;

        /// <summary>
        /// Supplied by the concrete client. This class only declares it.
        /// </summary>
        protected abstract IRemotePrincipalManager RPM { get; }

        protected abstract IPasswordManager PasswordManager { get; }

        protected abstract StateBase State { get; }

        /// <summary>
        /// This is null in every state except Accepted, so it reports an identity only after the
        /// session has been accepted.
        /// </summary>
        public Security.ISecurityPrincipal? HostedIdentity => (State as Accepted)?.HostedIdentity;

        /// <summary>
        /// Null until the state is Accepted, following HostedIdentity.
        /// </summary>
        public string? AuthenticatedName => HostedIdentity?.Name;

        public abstract CredentialStatusCode StatusCode { get; }

        public abstract string RequestedName { get; }

        // Used to assess the availability of a scan-and-compare.
        public abstract object[] UserIndications { get; }

        protected abstract Common.TimerScheduler Scheduler { get; }

        public abstract string SessionKey { get; }

        protected DigitalIdentityClient00Abstract(IExecutionTarget et)
            : base(et)
        {
        }

        // Returns true if handle event tracing is enabled.
        protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(Diagnostics.DigitalIdentityEventsTraceFlag));

        // Returns true if state tracing is enabled.
        protected bool ShowState => ClassTrace.IsTraceEnabled(typeof(Diagnostics.DigitalIdentityStateTraceFlag));

        // Returns true if security tracing is enabled.
        protected bool ShowSecurity => ClassTrace.IsTraceEnabled(typeof(Diagnostics.DigitalIdentityClientTraceFlag));

        // Returns true if summary tracing is enabled.
        protected bool ShowSummary => ClassTrace.IsTraceEnabled(typeof(Diagnostics.DigitalIdentitySummaryTraceFlag));

        // Returns true if verbose tracing is enabled.
        protected bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(Diagnostics.DigitalIdentityVerboseTraceFlag));

        // The Handle as IServiceProvider.
        public abstract object GetService(Type serviceType);

        // Must specify name of the service used to perform pairing.
        // name could be null, or handled with delayed delivery. The requested name could be an OpenRing name within doman,
        // or a URI in an environment that perform HTTP/TLS pairing.
        public abstract void SetRequestedName(string rname, string sname, string devicecid);

        // Implementation of the interface
        public abstract object Process(object data, object parameter);

        // Handle the SetRequestedName
        protected abstract void ProcessSetRequestNamed(SetRequestedNameEvent e);

        // Handle Authenticatio network data flowing into the TCP/pairing system
        protected abstract void ProcessAuthenticationData(AuthenticationDataEvent e);

        // Handle request to create proper credential challenge to be delivered to the acceptor
        protected abstract void ProcessCreateChallenge(CreateChallengeEvent e);

        // Handle the oerification data provided by the acceptor
        protected abstract void ProcessPasswordVerify(PasswordVerifyEvent e);

        // Handle the verification token from the acceptor
        protected abstract void ProcessVerifyToken(VerifyTokenEvent e);

        // Handle request to add user indication
        protected abstract void ProcessUserIndication(UserIndicationEvent e);

        // Handle request to clear user indication
        protected abstract void ProcessClearIndication(ClearIndicationEvent e);

        // Handle activate-begin
        protected abstract void ProcessActivateBegin(ActivateBeginEvent e);

        // Process activate confirm
        protected abstract void ProcessActivateConfirm(ActivateConfirmEvent e);

        // Process binday to account
        protected abstract void ProcessHostedIdentity(HostedIdentityEvent e);

        // Process session commitment
        protected abstract void ProcessSessionCommitment(SessionCommitmentEvent e);

        // Adds a user indication
        protected abstract void AddUserIndication(object indication);
        //
        // Reports state machine failure. 
        //
        protected void ReportUnhandledEvent(object e)
        {
            // Used when an event does not match the current state. It only logs, so the event is
            // dropped and the state stays the same.
            Log.Warning("[{0}] state [{1}] event [{2}] unhandled.", this, State, e);
        }

        //
        // Reports state machine failure.
        //
        protected void ReportError(Exception ex)
        {
            // Logs only a summary of the exception, together with the state it happened in.
            Log.Warning("E2111-10: state [{0}] error:\n{1}", State, ex.ToSummaryString());
        }

        //
        // Reports warning.
        //
        protected void Warning(string message, object? data = null)
        {
            Log.CreateWarning()
                .WithHeader(message)
                .WithData(data)
                .Submit();
        }

        //
        // Trace
        //
        protected void TraceSecurity(string method, bool input, object message)
        {
            // When security tracing is off, the message is not even converted to a string.
            if (ShowSecurity)
            {
                string msg = message?.ToString() ?? string.Empty;
                // Keeps only the first 24 characters, so a message of 30 characters prints as 24
                // characters followed by " ...". This limits how much of a security value reaches
                // the log.
                if (msg.Length > 24) msg = msg.Substring(0, 24) + " ...";
                Log.Network("[{0,-30}] {1} {2,-24} {3}", this, input ? "---->" : "<----", method, msg);
            }
        }

        //
        // Trace
        //
        protected void TraceSummary(string message)
        {
            if (ShowSummary)
            {
                Log.Debug("{0}", message);
            }
        }

        //
        // Trace
        //
        protected void Trace(string message)
        {
            // The doubled braces leave a literal {0} in the format string after interpolation, so
            // the message text is filled in by Log.Network and never parsed as a format.
            Log.Network($"[{this}] {{0}}", message);
        }
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition == true)
            {
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        //
        // String representation of this pairing handle object.
        //
        public sealed override string ToString()
        {
            // For example "Client(42)". It combines the runtime type name with the handle ID and
            // is used as the prefix of every log line.
            return GetType().Name + "(" + ID.ToString() + ")";
        }

        //
        // Defines the valid stages of the state-machine.
        //
        protected abstract class StateBase
        {
            public abstract CredentialStatusCode Code { get; }

            public override string ToString() => GetType().Name;
        }

        //
        // State that can have a completion.
        //
        protected abstract class StateWithCompletion : StateBase
        {
            /// <summary>
            /// The waiting caller. It is held until the state is left, so the caller stays blocked
            /// for as long as the state lasts.
            /// </summary>
            public readonly SynchronousEvent E;

            public StateWithCompletion(SynchronousEvent e)
            {
                E = e;
            }

            /// <summary>
            /// Called by OnStateChanged whenever a state of this kind is replaced, including when
            /// the new state is of the same kind.
            /// </summary>
            public virtual void OnStateExited()
            {
            }
        }

        //
        // Uninitialized result, or session lost without intention.
        // Used as the initial state. 
        //
        protected class Initial : StateBase
        {
            public override CredentialStatusCode Code => CredentialStatusCode.unspecified;

            public Initial()
            {
            }
        }

        //
        // Loose session - has SetRequestedName(), but not hosting any service.
        //
        // In this stage a session exists but is not bound to receive a service.
        // There is a clear expectation that this session has a good credential,
        // but it is not meaningful for anybody (except for the PairingHandle).
        //
        //
        protected class HostingPossible : StateBase
        {
            public override CredentialStatusCode Code => CredentialStatusCode.passwordoractivation;

            public HostingPossible()
            {
            }
        }

        //
        // Client is requesting a challenge from the host. Now is the time to use the local credentials, and create the session key.
        //
        // We have a perfect credential match. The credentials can be exchanged, so now the correct name(s) for the service
        // can be associated with the other party.
        //
        // Within this state, the state can change multiple times.
        // The credential manager will be asked to produce a challenge.
        //
        // At this stage the peer scanners will begin to use these credentails.
        // Full version of the client will start to generate keypair.
        // Reduced version of the client module will begin fetching the data from a cache that holds then in memory.
        // Use of the cached credentails should relax the time-requirement on the client.
        // 
        protected class ChallengeRequested : StateBase
        {
            public readonly object Challenge;
            public readonly IPasswordContext Context;

            public override CredentialStatusCode Code => CredentialStatusCode.passwordchallenge;

            public ChallengeRequested(IPasswordContext c, object challenge)
            {
                Challenge = challenge;
                Context = c;
            }
        }

        //
        // Client is awaiting activation from the user / user interface.
        //
        // After this request lapses, the credential can no longer be used.
        // It is not clear at this backranch, how this would be returned to the caller.
        // Client has received a pretty good R. What is needed is to get activated,
        // by calling IRemoteProcessManager::ActivateBegin().
        // This is the main difference between Credential and declare:When were are
        // activating the session.
        // 
        protected class ActivationRequested : StateBase
        {
            /// <summary>
            /// Kept so that a timed-out activation can return to this exact challenge state instead
            /// of starting over.
            /// </summary>
            public readonly ChallengeRequested Previous;

            public override CredentialStatusCode Code => CredentialStatusCode.activateconfirm;

            public ActivationRequested(ChallengeRequested previous)
            {
                Previous = previous;
            }
        }

        //
        // Delivery identity. Waiting for IP address.
        //
        // The login stage completed (a session is present), but is not bound to any service.
        //
        // "ok" result can no longer be based on P4989 values. The host is directing that the ok
        // stage will take place as if the binding was established.  Unlike the self-signature, where
        // at the point of session establishment, a "hidden" account would exist locally.
        //
        // NOTE: this opens the stage to a new difficult issue. We could have a session, without a base.
        // But, we can't tell exactly what name is in control of the session. So, how do the names begin
        // to pair when we literally don't know that belongs? Is this a synchronization problem?
        // And, since the client is provided with a randomly generated problem, it must then process the
        // activation of the account upon yet-another alias by which is account could be known. I mean
        // in reality that could be easy for the host to provide a temporary alias... right? Its really
        // not a big deal, because the host is not known to do that. Us and the host now have a
        // situation where a peak session is possible, but it is indeterminate whom it
        // could be assigned to. And we don't have any instructions as to what should happen!
        // Reset connection? Inquire from IP38? Deferred mitigation gateway? How is it to behave?
        //
        // Introduction of defining permant vs temporary names has solved this problem. No inquiry policy is needed.
        //
        //
        protected class BindToAccount : StateWithCompletion
        {
            public override CredentialStatusCode Code => CredentialStatusCode.progress;

            public BindToAccount(SynchronousEvent e)
                : base(e)
            {
            }

            public override void OnStateExited()
            {
                // The bind request is completed without error whenever this state is left,
                // whatever the next state is.
                E.Complete(null);
            }
        }

        //
        // Card not available. Higher level process faulted.
        //
        protected class AccountNotAvailable : StateBase
        {
            public readonly ErrorEvent E;

            public override CredentialStatusCode Code => CredentialStatusCode.unavailable;

            public AccountNotAvailable(ErrorEvent e)
            {
                E = e;
            }
        }

        //
        // Client is online and ready to go!
        //
        // Client is in session, and its account is not hosted.
        // The identityAccount is returned so the caller can bind to the hosted service.
        //
        protected class Accepted : StateBase
        {
            public readonly Security.ISecurityPrincipal HostedIdentity;
            public override CredentialStatusCode Code => CredentialStatusCode.accepted;
            public Accepted(Security.ISecurityPrincipal hosted)
            {
                HostedIdentity = hosted;
            }
        }

        //
        // Event passed to state machine
        //
        protected abstract class SimpleEvent
        {
            public override string ToString() => GetType().Name;
        }

        //
        // Event passes to the state machine.
        //
        protected abstract class SynchronousEvent : WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        //
        // Event to instruct state machine to attempt to establish a session with a peer.
        //
        protected class SetRequestedNameEvent : SynchronousEvent
        {
            public readonly string RequestedName;
            public readonly string ServiceName;
            public string DeviceCID { get; }
            public SetRequestedNameEvent(string requestedname, string servicename,string devicecid)
            {
                RequestedName = requestedname;
                ServiceName = servicename;
                DeviceCID = devicecid;
            }
        }

        //
        // Instruct the processing connection with a HTTP service URI, and return that object back in the connection request
        //
        protected class AuthenticationDataEvent : SynchronousEvent
        {
            public readonly object Input;
            /// <summary>
            /// Filled in by the handler before the event is completed, and read by the caller after
            /// it waits.
            /// </summary>
            public object? Output = null;

            public AuthenticationDataEvent(object data)
            {
                Input = data;
            }
        }

        //
        // Provide AcceptorCommitment received from the remote entity, used to initiate the true cryptographic session.
        //
        protected class CreateChallengeEvent : SynchronousEvent
        {
            public readonly object Commitment;

            public CreateChallengeEvent(object r1)
            {
                Commitment = r1;
            }
        }

        //
        // Provide the true acceptor verifier, supplied based on the credential that is matched.
        //
        protected class PasswordVerifyEvent : SynchronousEvent
        {
            public readonly object Verifier;

            public PasswordVerifyEvent(object verifier)
            {
                Verifier = verifier;
            }
        }

        //
        // Instruct state machine to verify the token from acceptor
        //
        // The argument is supposed to be a HttpResponseMessage.
        //
        protected class VerifyTokenEvent : SynchronousEvent
        {
            public object? Authentication;

            public VerifyTokenEvent( object authentication)
            {
                Authentication = authentication;
            }
        }

        //
        // Begin the obtaining of a user activation to start the process of activating the credential
        //
        protected class ActivateBeginEvent : SynchronousEvent
        {
            public readonly CredentialActivateBeginRequest Parameter;

            public ActivateBeginEvent(CredentialActivateBeginRequest parameter)
            {
                Parameter = parameter;
            }
        }

        //
        // Used internally to process timeout.
        //
        protected class ActivationTimeoutEvent : SimpleEvent
        {
            public readonly ActivationRequested State;

            public ActivationTimeoutEvent(ActivationRequested state)
            {
                State = state;
            }
        }

        //
        // Process the activate confirmation with matching authentication information.
        //
        protected class ActivateConfirmEvent : SynchronousEvent
        {
            public readonly CredentialActivateConfirmRequest Parameter;

            public ActivateConfirmEvent(CredentialActivateConfirmRequest parameter)
            {
                Parameter = parameter;
            }
        }

        //
        // Process the session commitment using the existing credential.
        //
        protected class SessionCommitmentEvent : SynchronousEvent
        {
            public readonly CredentialSessionCommitmentRequest Parameter;

            public SessionCommitmentEvent(CredentialSessionCommitmentRequest parameter)
            {
                Parameter = parameter;
            }
        }

        //
        // Instruct the state machine to clear the indication.
        //
        protected class ClearIndicationEvent : SimpleEvent
        {
            public ClearIndicationEvent()
            {
            }
        }

        //
        // Hosted account is known.
        //
        protected class HostedIdentityEvent : SimpleEvent
        {
            public readonly Security.ISecurityPrincipal Principal;

            public HostedIdentityEvent(Security.ISecurityPrincipal principal)
            {
                Principal = principal;
            }
        }

        //
        // Provide access to user indication object to the state machine
        //
        protected class UserIndicationEvent : SimpleEvent
        {
            public readonly object? Indication;

            public UserIndicationEvent(object? argument)
            {
                Indication = argument;
            }

            public override string ToString()
            {
                // Shows the indication inline so the event trace shows what was posted; null shows
                // as "()".
                return base.ToString() + "(" + Indication?.ToString() + ")";
            }
        }

        //
        // Report an error to the state machine
        //
        protected class ErrorEvent : SimpleEvent
        {
            public readonly Exception Error;

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        //
        // Enumerates the initially supported messages.
        //
        protected enum MessageFormat
        {
            // Sometimes we want to send raw octets over the pipeline. Explicitly marking the intended format is therefore an important step.
            Undefined,

            // Simple HTTP connection. May not deliver "Connection" back to server upon disconnect.
            MessageFormatURI,
        }
    }
}
