/*
 * Adds the event-driven state machine to the key-store entry: events are queued to a private
 * machine that starts in Initial and dispatches each event to the handler registered for its type.
 * The machine reports each state change back through OnStateChanged so derived layers can react,
 * and it logs events and transitions when event tracing is on. The constructor wires OpenEvent to
 * ProcessOpen.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;

using Security;

namespace                   QUASADEX.Security.Implementation.KSEntry
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    internal abstract class     KeyStoreEntry01State: KeyStoreEntry00Abstract
    {
        private readonly Machine    _machine;

        private class               Machine: EventStateMachine<object, StateBase>
        {
            private readonly KeyStoreEntry01State _parent;

            public                  Machine(KeyStoreEntry01State parent): base(new Initial())
            {
                _parent = parent;
            }
            /// <summary>
            /// Logs after the handler has run, so State shows the state the event left behind.
            /// </summary>
            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if(_parent.ShowEvents)
                {
                    Log.Debug("[{0}] state [{1,-30}] ----- [{2}]", _parent, State, e);
                }
            }
            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                if(_parent.ShowEvents)
                {
                    Log.Pimp("[{0}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);
                }
                // Forwarding here is what lets derived layers start work on entering a state; it
                // runs after the transition has been logged.
                _parent.OnStateChanged(sold, snew);
            }
        }

        protected StateBase     State { get { return _machine.State; } }
        protected void          SetState(StateBase snew)
        {
            _machine.SetState(snew);
        }
        /// <summary>
        /// Returns the same event so callers can queue it and then wait on it in one expression.
        /// </summary>
        protected T             QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }
        protected virtual void  OnStateChanged(StateBase sold, StateBase snew)
        {
        }
        protected void          AddHandler<T>(Action<T> a)
        {
            _machine.AddHandler(a);
        }

        protected                   KeyStoreEntry01State()
        {
            // The machine must exist before any handler is registered, including the handlers that
            // derived constructors add after this one runs.
            _machine = new Machine(this);
            
            AddHandler<OpenEvent>(ProcessOpen);
        }

        protected void              ReportUnhandledEvent(object e)
        {
            Log.Warning("[{0}] unhandled event [{1}] in state [{2}].", this, e, State);
        }
    }
}
