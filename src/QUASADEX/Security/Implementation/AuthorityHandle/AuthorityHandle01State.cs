namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Linq;
    using Common;
    using QUASADEX.Exceptions;
    using QUASADEX.Interfaces;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Security;
    using QUASADEX.Handles;
    using Security.Implementation;
    using global::Security.Interfaces;
    using global::Security.Interfaces.Certificates;
    using global::Security.ECIC.Elements;
    using global::Security.ECIC;
    using QUASADEX.Commands.Network;
    using QUASADEX.Commands.Security.Report;
    using Security;
    using QUASADEX.Extensions;
    using QUASADEX.Commands.Identifiers;
    using global::Security.Interfaces.KeyStores;
    using QUASADEX.Commands.Catalog;
    using QUASADEX.Commands.Storage;
    using QUASADEX.Interfaces.Converter;

    /// <summary>
    /// Defines an intermediate <see cref="AuthorityHandle"/> implementation
    /// that supports one state 0-3 state machine.
    /// </summary>
    internal abstract class AuthorityHandle01State : AuthorityHandle00Abstract
    {
        /// <summary>
        /// The internal state-machine.
        /// </summary>
        private readonly Machine _machine;

        // Construction
        /// <summary>
        /// Constructs and returns an instance of the <see cref="AuthorityHandle"/>.
        /// </summary>
        /// <param name="et">The execution target.</param>
        protected AuthorityHandle01State(IExecutionTarget et)
          : base(et)
        {
            // The machine is created before any handler is registered, because AddHandler forwards
            // to it and would fail on a null field.
            _machine = new Machine(this);
            AddHandler<IssueCertificateEvent>(ProcessIssueCertificate);
            AddHandler<PublishCertificateEvent>(ProcessPublishCertificate);
            AddHandler<ProtocolCompleteEvent>(ProcessProtocolComplete);
            AddHandler<PublicEndPointEvent>(ProcessPublicEndPoint);
            AddHandler<ReportEvent>(ProcessReport);
            AddHandler<CertificateQueryEvent>(ProcessCertificateQuery);
        }

        // State Input Qeues
        /// <summary>
        /// Handles the <see cref="ProtocolCompleteEvent"/> by signaling
        /// the wait handle found within the protocol containing event.
        /// </summary>
        protected override void ProcessProtocolComplete(
          ProtocolCompleteEvent e
          )
        {
            // Signals the waiter held by the original event; a null Error means success, otherwise
            // the waiter observes the exception.
            e.E.Complete(e.Error);
        }

        /// <summary>
        /// Derived types can override to this method invoked when the intermediate
        /// manager enters a new state.
        /// </summary>
        /// <param name="sold">The old state.</param>
        /// <param name="snew">The new state.</param>
        protected virtual void OnStateChanged(
          StateBase sold,
          StateBase snew
          )
        {
        }

        /// <summary>
        /// Queues an input event to the state machine.
        /// </summary>
        /// <typeparam name="T">The provided event type.</typeparam>
        /// <param name="e">The provided object.</param>
        /// <returns>The queued event.</returns>
        protected T QueueEvent<T>(
            T e
            )
        {
            // Returns the same event so callers can chain Wait on a waitable event, as
            // AddAuthorityLog and AddPublicEndPoint do.
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<T>(
            Action<T> a
            )
        {
            // Handlers are keyed by event type; each derived constructor registers its own types
            // after the base constructor has run.
            _machine.AddHandler<T>(a);
        }

        /// <summary>
        /// Returns the current authority state.
        /// </summary>
        protected new StateBase State => _machine.State;

        /// <summary>
        /// Sets a new state.
        /// </summary>
        /// <param name="snew">The new state to set.</param>
        protected void SetState(StateBase snew)
        {
            // State changes go through the machine so OnAfterStateChange logs the transition and
            // calls OnStateChanged.
            _machine.SetState(snew);
        }
        protected void ValidateEventProcessing(bool inside)
        {
            // Guards against waiting on the queue from inside a handler, which would block the
            // thread that must drain it, and against handler-only work running outside event
            // processing.
            if (_machine.IsProcessing != inside)
                throw new InvalidOperationException($"[{this}] must{(inside ? "" : " not")} be in event-processing.");
        }

        /// <summary>
        /// Defines the Authority's internal stack machine.
        /// </summary>
        private class Machine : EventStateMachine< object, StateBase>
        {
            /// <summary>
            /// Back reference used to read trace flags and to forward state changes to the owning
            /// authority.
            /// </summary>
            private readonly AuthorityHandle01State _parent;

            /// <summary>
            /// Constructs and returns an instance of the <see cref="Machine"/>.
            /// </summary>
            public Machine(AuthorityHandle01State parent)
              : base(new Initial())
            {
                _parent = parent;
            }
            /// <summary>
            /// Post-processes the provided input.
            /// </summary>
            /// <param name="e">The input from the queue.</param>
            protected override void OnAfterEventProcess(object e)
            {
                // Logging runs after the base post-processing, so the logged State is the state
                // left behind by the event.
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents)
                    Log.Debug("[{0,-30}] state [{1,-30}] ----- [{2}]", _parent, State, e);
            }

            /// <summary>
            /// Responds to the a change of state.
            /// </summary>
            /// <param name="sold">The old state.</param>
            /// <param name="snew">The new state.</param>
            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents || _parent.ShowState)
                    Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);
                // Derived overrides see the change only after the machine has committed the new
                // state and logged it.
                _parent.OnStateChanged(sold, snew);
            }
        }
    }
}
