/*
 * Runs a pairing handle as an event-driven state machine that starts in Initial. The constructor
 * registers one handler for each event type, and each handler routes to an overridable Process
 * method. Derived classes change state and post events only through the protected SetState,
 * QueueEvent and AddHandler wrappers. The status code and the current state are both read from the
 * machine's current state. Every transition is logged when ShowEvents or ShowState is set and is
 * then passed to OnStateChanged; each processed event is logged only when ShowEvents is set.
 */
namespace Communication.Server.DIGID.Implementation.Pairing {
    using System;
    using Common;
    using QUASADEX;

    internal abstract class PairingHandle01State : PairingHandle00Abstract {
        /// <summary>
        /// Owns the current state and the event queue; created in the constructor and never
        /// replaced.
        /// </summary>
        private readonly Machine _machine;

        protected void SetState(StateBase snew) {
            _machine.SetState(snew);
        }

        /// <summary>
        /// Returns the same event it was given, so a caller can queue an event and keep a reference
        /// to it in one expression.
        /// </summary>
        protected T QueueEvent<T>(T e) {
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<T>(Action<T> a) {
            _machine.AddHandler<T>(a);
        }

        protected override Communication.Server.DIGID.Commands.OpenIdentityStatusCode StatusCode {
            get {
                return State.Code;
            }
        }

        protected override StateBase State {
            get {
                return _machine.State;
            }
        }

        /// <summary>
        /// The machine must be assigned before the AddHandler calls, because AddHandler
        /// dereferences _machine and would fail on null.
        /// </summary>
        protected PairingHandle01State(IExecutionTarget et) : base(et) {
            _machine = new Machine(this);
            AddHandler<QueryStatusEvent>(ProcessQueryStatus);
            AddHandler<ServiceResolverEvent>(ProcessServiceResolver);
            AddHandler<AcceptorInquiryEvent>(ProcessAcceptorInquiry);
            AddHandler<AcceptorResetEvent>(ProcessAcceptorReset);
            AddHandler<AcceptorSelectEvent>(ProcessAcceptorSelect);
            AddHandler<AcceptorTokenEvent>(ProcessAcceptorToken);
            AddHandler<AcceptorReadyToCommitEvent>(ProcessAcceptorReadyToCommit);
            AddHandler<PasswordVerifyEvent>(ProcessPasswordVerify);
            AddHandler<PasswordChallengeEvent>(ProcessPasswordChallenge);
            AddHandler<PasswordAcceptedEvent>(ProcessPasswordAccepted);
            AddHandler<TokenVerifyEvent>(ProcessTokenVerify);
            AddHandler<TokenAcceptedEvent>(ProcessTokenAccepted);
            AddHandler<UserIndicationsEvent>(ProcessUserIndications);
            AddHandler<ActivateOptionsEvent>(ProcessActivateOptions);
            AddHandler<ActivateBeginEvent>(ProcessActivateBegin);
            AddHandler<ActivateConfirmEvent>(ProcessActivateConfirm);
            AddHandler<SessionCommitmentEvent>(ProcessSessionCommitment);
            AddHandler<ErrorEvent>(ProcessErrorEvent);
            AddHandler<SwitchToStateEvent>(ProcessSwitchToState);
        }


        /// <summary>
        /// Lets any code switch state by queueing an event, so the change happens inside event
        /// processing rather than directly from the caller.
        /// </summary>
        private void ProcessSwitchToState(SwitchToStateEvent e) {
            SetState(e.SNew);
        }

        protected virtual void ProcessErrorEvent(ErrorEvent e) {
            // Once in Failed, a later error is reported as unhandled instead of replacing the
            // state, so the first failure's error is the one kept.
            if (State is Failed) {
                ReportUnhandledEvent(e);
                return;
            }
            Common.Log.Error("E2109-31: pairing handle failed:\n{0}", e.Error.ToSummaryString());
            SetState(new Failed(e.Error));
        }

        /// <summary>
        /// Called by Machine after every transition, including those made through
        /// SwitchToStateEvent; the default does nothing.
        /// </summary>
        protected virtual void OnStateChanged(StateBase sold, StateBase snew) {
        }

        protected void ValidateEventProcessing(bool inside) {
            // Throws when the processing flag differs from the expectation: for example,
            // ValidateEventProcessing(true) called outside a handler produces the "must be"
            // message, and false called inside one produces "must not be".
            if (_machine.IsProcessing != inside)
                throw new InvalidOperationException(
                    "E2626-03: [" + this + "] must" + (inside ? ""
                                                               : " not") + " be in event-processing."
                );
        }

        private class Machine : Common.EventStateMachine<object, StateBase> {
            private readonly PairingHandle01State _parent;

            public Machine(PairingHandle01State parent) : base(new Initial()) {
                _parent = parent;
            }

            /// <summary>
            /// Logs first and then notifies the parent, so an override of OnStateChanged sees each
            /// transition after the new state is in place.
            /// </summary>
            protected override void OnAfterStateChange(StateBase sold, StateBase snew) {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents || _parent.ShowState) {
                    Common.Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}].", _parent, sold, snew);
                }
                _parent.OnStateChanged(sold, snew);
            }

            protected override void OnBeforeEventProcess(object e) {
                base.OnBeforeEventProcess(e);
            }

            protected override void OnAfterEventProcess(object e) {
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents) {
                    // Logged after the handler has run, so the state shown is the one the event
                    // left behind.
                    Common.Log.Debug("[{0,-30}] state [{1,-30}] ----- [{2}].", _parent, this.State, e);
                }
            }
        }
    }
}
