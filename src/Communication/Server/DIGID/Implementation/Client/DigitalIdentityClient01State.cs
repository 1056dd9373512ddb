using QUASADEX;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using Communication.Interfaces;
using Security;
using Security.Interfaces.Authentication;
using Security.Interfaces.Passwords;
using Security.Passwords;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient01State : DigitalIdentityClient00Abstract
    {
        // Our private state-machine.  Drives the state of the client.
        private readonly Machine _machine;

        // Master scheduler for control of state-change timeouts and overall time control
        private readonly Lazy<Common.TimerScheduler> _scheduler;

        //
        // State transition manager
        //
        protected void SetState(StateBase snew) => _machine.SetState(snew);

        //
        // Event queing manager
        //
        protected T QueueEvent<T>(T e)
        {
            // Returns the same instance so the caller can wait on a SynchronousEvent after queuing
            // it.
            _machine.QueueEvent(e);
            return e;
        }

        //
        // Event handler manager
        //
        protected void AddHandler<T>(Action<T> a) => _machine.AddHandler(a);

        //
        // Access to the task scheduler used by this client. Used to manage timeouts.
        //
        protected override TimerScheduler Scheduler => _scheduler.Value;

        //
        // Retrieves the current state of the handle - used internally.
        //
        protected override StateBase State => _machine.State;

        //
        // Provides access to the credential wrapper
        //
        public override CredentialStatusCode StatusCode => State.Code;

        //
        // Provides a credential handle / holder for the base functionality of the DigitalIdentityClient.
        //
        protected DigitalIdentityClient01State(IExecutionTarget target)
            : base(target)
        {
            // Lazy, so no timer scheduler is created unless an activation timeout is actually set.
            _scheduler = new Lazy<TimerScheduler>(() => new TimerScheduler());

            // Construct the state-machine
            _machine = new Machine(this);
            // Handlers are registered by event type. Each event class has exactly one handler
            // here, and ErrorEvent goes to the overridable ProcessError.
            AddHandler<AuthenticationDataEvent>(ProcessAuthenticationData);
            AddHandler<SetRequestedNameEvent>(ProcessSetRequestNamed);
            AddHandler<CreateChallengeEvent>(ProcessCreateChallenge);
            AddHandler<PasswordVerifyEvent>(ProcessPasswordVerify);
            AddHandler<VerifyTokenEvent>(ProcessVerifyToken);
            AddHandler<ActivateBeginEvent>(ProcessActivateBegin);
            AddHandler<ActivationTimeoutEvent>(ProcessActivationTimeout);
            AddHandler<ActivateConfirmEvent>(ProcessActivateConfirm);
            AddHandler<UserIndicationEvent>(ProcessUserIndication);
            AddHandler<ClearIndicationEvent>(ProcessClearIndication);
            AddHandler<HostedIdentityEvent>(ProcessHostedIdentity);
            AddHandler<SessionCommitmentEvent>(ProcessSessionCommitment);
            AddHandler<ErrorEvent>(ProcessError);
        }

        //
        // Process timeout expiration for extra safety. We don't want to leave
        // a timer running that is no longer needed.
        //
        private void ProcessActivationTimeout(ActivationTimeoutEvent e)
        {
            // Compares by reference. A timeout from an earlier activation, or one that fires after
            // the state has changed, is only reported and is otherwise ignored.
            if (State == e.State)
            {
                // The expiry is queued as a user indication, not handled inline, so it runs as a
                // separate event after the state change below.
                QueueEvent(new UserIndicationEvent(new Exception("E2114-02: activation request expired.")));
                // Returning to the saved ChallengeRequested means the user can activate again
                // without a new challenge.
                SetState(e.State.Previous);
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        protected virtual void ProcessError(ErrorEvent e)
        {
            Log.Error("[" + this + "] error:\n{0}", e.Error.ToSummaryString());
            // Errors are logged and then reported as unhandled. A subclass has to override this to
            // change state on an error.
            ReportUnhandledEvent(e);
        }

        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
            // If the old state was a state requiring exit handling
            if (sold is StateWithCompletion swc)
            {
                // The old state is completed first, before any timeout work, so a waiter is
                // released even if scheduling throws.
                swc.OnStateExited();
            }

            // If the state is activation request, setup activation timeout
            if (snew is ActivationRequested e)
            {
                // The timeout is keyed on the state object, so it can be cancelled when that exact
                // state is left. The callback only queues an event and does not touch the state
                // from the timer thread.
                Scheduler.SetTimeout(snew, ActivationTimeout, () => QueueEvent(new ActivationTimeoutEvent(e)));
            }

            // If the state is leaving activation waiting, remove activation timeout.
            if (sold is ActivationRequested)
            {
                // This also runs when one ActivationRequested replaces another. The new timeout
                // was set above under a different key, so it is unaffected.
                Scheduler.CancelTimeout(sold);
            }
        }

        protected void ValidateEventProcessing(bool inside)
        {
            // Lets callers assert which side of event processing they are on. For example,
            // ValidateEventProcessing(false) throws if it is called from inside a handler.
            if (_machine.IsProcessing != inside)
            {
                throw new InvalidOperationException("[" + this + "] must" + (inside ? "" : " not") + " be in event-processing.");
            }
        }

        //
        // Used internally to provide state-chanage notification to the handler
        //
        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly DigitalIdentityClient01State _parent;

            public Machine(DigitalIdentityClient01State parent)
                : base(new Initial())
            {
                _parent = parent;
            }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                // The base work runs first, so the state has already changed before the logging
                // and exit handling run.
                base.OnAfterStateChange(sold, snew);

                if (_parent.ShowEvents||_parent.ShowState)
                {
                    Log.Highlight("[{0,-30}] state [{1,-30}] ====> [{2}].", _parent, sold, snew);
                }

                // Perform state-change completion
                _parent.OnStateChanged(sold, snew);
            }

            protected override void OnBeforeEventProcess(object e)
            {
                base.OnBeforeEventProcess(e);
            }

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);



                if (_parent.ShowEvents == true)
                {
                    // Logged after processing, so the state shown is the one that resulted from
                    // this event.
                    Log.Debug("[{0,-30}] ----- [{1,-30}] event [{2}].", _parent, State, e);
                }
            }
        }
    }
}
