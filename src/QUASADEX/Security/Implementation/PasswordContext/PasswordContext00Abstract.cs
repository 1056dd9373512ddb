/*
 * Defines the state model and event types of a password context that runs a challenge, activation
 * and password-setting exchange with a client. The states form a chain: Initial accepts a client
 * commitment, ChallengeSent holds the protocol terminal and may start activation, Activation holds
 * the decrypted new password key and the activation code, and ActivationVerified or LoginVerified
 * end the exchange. Marker interfaces on the states decide which operations a state admits, and
 * the Terminal property finds the protocol terminal through them. Each public operation has a
 * waitable event that carries inputs in and results out, and derived layers supply the handlers
 * and the machine.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

using QUASADEX.Diagnostics;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Passwords;

namespace                   QUASADEX.Security.Implementation.PasswordContext
{
#pragma warning disable CA1063
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    public abstract partial class PasswordContext00Abstract: IPasswordContext
#pragma warning disable CS1591
    {
        public abstract string AuthenticatedName { get; }

        protected abstract class StateBase
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Marks states that end the exchange; ActivationVerified and LoginVerified derive from it.
        /// </summary>
        protected abstract class Final: StateBase
        {
        }
        /// <summary>
        /// The starting state, and the only state declared here that accepts a commitment.
        /// </summary>
        protected class Initial               : StateBase, ICanAcceptCommitment
        {
        }
        /// <summary>
        /// Entered after a challenge is generated. It keeps the server-side protocol terminal so
        /// later steps can read the shared secret from it, and it is the only declared state from
        /// which activation can start.
        /// </summary>
        protected class ChallengeSent         : StateBase, IAcceptActivationStart, IHaveSecurity
        {
            private readonly ISecurityProtocolTerminal _terminal;

            public ISecurityProtocolTerminal Terminal
            {
                get { return _terminal; }
            }

            public ChallengeSent(ISecurityProtocolTerminal terminal)
            {
                _terminal = terminal;
            }

        }
        protected class Activation            : StateBase, IHaveSecurity
        {
            /// <summary>
            /// The state that activation started from; Terminal casts it to IHaveSecurity, so it
            /// must implement that interface as well.
            /// </summary>
            public readonly StateBase      Previous;
            public readonly Key            NewPasswordKey;
            public readonly string         ActivationCode;
            public readonly string         RequestedName;

            public ISecurityProtocolTerminal Terminal
            {
                get
                {
                    return ((IHaveSecurity)Previous).Terminal;
                }
            }

            public Activation(StateBase previous, Key newpv, string ac, string upn)
            {
                // For example, starting from Initial throws here because Initial does not
                // implement IAcceptActivationStart, while starting from ChallengeSent passes.
                if(!(previous is IAcceptActivationStart))
                {
                    throw new ArgumentException("E2158-13: activation cannot start in [" + previous + "].");
                }

                Previous       = previous;
                NewPasswordKey = newpv ?? throw new ArgumentNullException();
                ActivationCode = ac ?? throw new ArgumentNullException();
                // The requested name may be null; the key and the activation code may not.
                RequestedName  = upn;
            }
        }
        protected class ActivationVerified    : Final
        {
            /// <summary>
            /// Keeps the Activation it finished, so the key, code and name stay reachable after
            /// verification.
            /// </summary>
            public readonly Activation  Previous;

            public ActivationVerified(Activation previous)
            {
                Previous = previous;
            }
        }
        protected class LoginVerified         : Final
        {
        }

        protected abstract class PasswordContextWaitableEvent: WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        protected class GenerateChallengeEvent: PasswordContextWaitableEvent
        {
            /// <summary>
            /// Commitment is the input; the handler fills Challenge and ManagerKey.
            /// </summary>
            public byte[] Commitment;
            public byte[] Challenge;
            public byte[] ManagerKey;
        }
        protected class DecryptActivationEvent: PasswordContextWaitableEvent
        {
            public string UPN;
            public byte[] C1;
            public byte[] C2;
        }
        protected class VerifyActivationEvent : PasswordContextWaitableEvent
        {
            public string UPN;
            public byte[] PWDR1;
            /// <summary>
            /// Set by the handler to the outcome of the check; it is meaningful only when the event
            /// completes without error.
            /// </summary>
            public bool   Result;
        }
        /// <summary>
        /// Carries a name and a password handle; its handler derives and stores a verification key
        /// without any challenge or activation step.
        /// </summary>
        protected class SetPasswordEvent      : PasswordContextWaitableEvent
        {
            public string          UPN;
            public IPasswordKeyHandle Password;
        }

        /// <summary>
        /// No state declared here implements this, so the AuthenticatedName computed from the state
        /// yields null for all of them.
        /// </summary>
        protected interface IHaveAuthenticatedName
        {
            string AuthenticatedName { get; }
        }
        protected interface IHaveSecurity
        {
            ISecurityProtocolTerminal Terminal { get; }
        }
#pragma warning restore CS1591

        protected                   PasswordContext00Abstract()
        {
        }

        public override string        ToString()
        {
            return GetType().Name;
        }

        protected abstract byte[] EncodedManagerKey { get; }

        protected abstract ISecurityPrincipal Identity { get; }
        protected abstract IPasswordService Manager { get; }
        protected abstract Key         ManagerKey { get; }
        protected abstract IKeyStoreLoad Load { get; }
        protected abstract IPasswordStore PasswordStore { get; }
        protected abstract ISecurityProtocolServerFactory ProtocolFactory { get; }

        protected ISecurityProtocolTerminal
                                    Terminal
        {
            get
            {
                // Works in ChallengeSent and Activation, both of which implement IHaveSecurity; in
                // any other declared state, or when the terminal is null, it throws instead of
                // returning null.
                var es      = State as IHaveSecurity;
                var result  = es?.Terminal;

                if(result == null)
                {
                    throw new InvalidOperationException("E2158-11: security unavailable in state [" + State + "].");
                }

                return result;
            }
        }

        protected abstract StateBase    State { get; }
        public abstract void            DecryptActivation(string upn, Byte[] c1, Byte[] c2);
        public abstract void            GenerateChallenge(byte[] commitment, out byte[] challenge, out byte[] managerkey);
        public abstract bool            VerifyActivation(string upn, byte[] pwdr1);
        public abstract bool            VerifyLogin(string upn, byte[] r, byte[] s);
        protected abstract void         ProcessGenerateChallenge(GenerateChallengeEvent e);
        protected abstract void         ProcessDecryptActivation(DecryptActivationEvent e);
        protected abstract void         ProcessVerifyActivation(VerifyActivationEvent e);
#pragma warning disable IDE1006
        protected bool                  Verbose
#pragma warning restore IDE1006
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PasswordContextVerboseTraceFlag));
            }
        }
#pragma warning disable IDE1006
        protected bool                  ShowWarnings
#pragma warning restore IDE1006
        {
            get
            {
                // Verbose tracing implies warnings, so turning on verbose alone is enough to see
                // both.
                return Verbose || ClassTrace.IsTraceEnabled(typeof(PasswordContextWarningTraceFlag));
            }
        }
#pragma warning disable IDE1006
        protected bool                  ShowEvents
#pragma warning restore IDE1006
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PasswordContextEventsTraceFlag));
            }
        }
#pragma warning disable IDE1006
        protected bool                  ShowState
#pragma warning restore IDE1006
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PasswordContextStateTraceFlag));
            }
        }
        /// <summary>
        /// Stores the final password verification key under the requested name; the supervisor
        /// layer implements it.
        /// </summary>
        protected abstract void         SetPasswordVerificationKey(Key newpv, string requestedName);
        /// <summary>
        /// Logs only when verbose tracing is on; the two-argument overload lets a caller gate on a
        /// different flag.
        /// </summary>
        protected void Trace(string message)
        {
            Trace(Verbose, message);
        }
        protected void Trace(bool condition, string message)
        {
            if(condition)
            {
                Log.Create(LogSeverity.Verbose).WithHeader("[{0,-30}] {1}", this, message).Submit();
            }
        }
        /// <summary>
        /// Data objects such as a caught exception are attached to the log entry, and nothing is
        /// logged unless warnings are shown.
        /// </summary>
        protected void Warning(string message, params object[] data)
        {
            if(ShowWarnings)
            {
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }
        /// <summary>
        /// Called after every state transition; the base does nothing.
        /// </summary>
        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
            // Nothing
        }
        /// <summary>
        /// Returns null for every type unless a subclass overrides it.
        /// </summary>
        public virtual object GetService(Type type)
        {
            return null;
        }
        /// <summary>
        /// Hook for normalising or rejecting a subscriber name before it is used, for example to
        /// build key labels; the base returns it unchanged.
        /// </summary>
        protected virtual string ValidateSubscriberName(string argument)
        {
            return argument;
        }
    }
#pragma warning restore CS1591
}
