/*
 * Supplies the event state machine behind the password context. A private machine starts in
 * Initial, dispatches queued events to handlers by type, exposes its current state as State, and
 * reports each transition to OnStateChanged, logging it when tracing allows. The constructor
 * registers the challenge, decrypt-activation and verify-activation handlers, and derived layers
 * add further handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

namespace                   QUASADEX.Security.Implementation.PasswordContext
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    public abstract class       PasswordContext01State: PasswordContext00Abstract
    {
        private readonly Machine    _machine;

        private class               Machine: EventStateMachine<object, StateBase>
        {
            private readonly PasswordContext01State _parent;

            public                  Machine(PasswordContext01State parent): base(new Initial())
            {
                _parent = parent;
            }
            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if(_parent.ShowEvents)
                {
                    // Logged after the handler has run, so State is the state the event left
                    // behind.
                    Log.Debug("[{0,-30}] state [{1,-30}] event [{2}]", _parent, State, e);
                }
            }
            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                // Transitions are logged when either the event flag or the state flag is on.
                if(_parent.ShowEvents || _parent.ShowState)
                {
                    Log.Debug("[{0,-30}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);
                }
                _parent.OnStateChanged(sold, snew);
            }
            protected override bool AreStatesEqual(StateBase sold, StateBase snew)
            {
                // Equality by reference: replacing a state with a new object of the same type
                // still counts as a change.
                return  ReferenceEquals(sold, snew);
            }

        }

        /// <summary>
        /// Returns the event itself so a caller can chain a wait onto the queued event.
        /// </summary>
        protected T     QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }
        protected void  AddHandler<T>(Action<T> a)
        {
            _machine.AddHandler(a);
        }

        protected override StateBase
                        State { get { return _machine.State; } }

        protected void  SetState(StateBase snew)
        {
            _machine.SetState(snew);
        }

        public override string
                        AuthenticatedName { get { return (State as IHaveAuthenticatedName)?.AuthenticatedName; } }

        protected                   PasswordContext01State()
        {
            // Must be created before the AddHandler calls below and before any derived constructor
            // adds its own handlers.
            _machine = new Machine(this);
            AddHandler<GenerateChallengeEvent>(ProcessGenerateChallenge);
            AddHandler<DecryptActivationEvent>(ProcessDecryptActivation);
            AddHandler<VerifyActivationEvent> (ProcessVerifyActivation);
        }
    }
}
