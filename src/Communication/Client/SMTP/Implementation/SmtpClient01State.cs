/*
 * Keeps the client's current state in a private event-state machine that starts in Initial, and
 * gives later layers thin wrappers to read the state, change it, queue events and register
 * handlers. Its own handlers cover errors, connection closure and close requests. An error in an
 * active state records the exception and moves to Failed. An error while Failed or Closing moves
 * to Final. Each close request is held until Final is entered, when OnStateChanged completes every
 * held request.
 */
namespace Communication.Client.SMTP.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;

    public abstract class SmtpClient01State : SmtpClient00Abstract
    {
        public override IEnumerable<Exception> Errors { get => _errors; }

        protected StateBase State { get => _machine.State; }
        protected void SetState(StateBase snew) => _machine.SetState(snew);
        /// <summary>
        /// Returns the event it queued so the caller can wait on it, as Dispose does with its
        /// CloseEvent.
        /// </summary>
        protected T QueueEvent<T>(T e) { _machine.QueueEvent(e); return e; }
        protected void AddHandler<T>(Action<T> a) => _machine.AddHandler<T>(a);

        protected SmtpClient01State()
        {
            _machine = new Machine(this);
            AddHandler<ErrorEvent>(ProcessError);
            AddHandler<ConnectionClosedEvent>(ProcessConnectionClosed);
            AddHandler<CloseEvent>(ProcessClose);
        }

        protected void TriggerError(Exception error) => QueueEvent(new ErrorEvent(error));
        protected void TriggerError(string message) => QueueEvent(new ErrorEvent(new SmtpClientException(message)));

        protected void ReportUnhandledEvent(object e) => Log.Warning("[{0,-30}] unhandled event [{1}] state [{2}].", this, e, State);

        /// <summary>
        /// Blocks until ProcessClose or OnStateChanged completes the CloseEvent, so it returns at
        /// once only if the client is already Final.
        /// </summary>
        protected override void Dispose(Boolean disposing) => QueueEvent(new CloseEvent()).Wait();

        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
            // Releases every close waiter queued by ProcessClose; an override that skips the base
            // call leaves those waiters blocked.
            if (snew is Final) while (_closewaiters.Any()) _closewaiters.Dequeue().Complete();
        }

        /// <summary>
        /// Repeated close requests while Closing are only queued, so only the first one switches to
        /// Closing.
        /// </summary>
        private void ProcessClose(CloseEvent e)
        {
            if (State is Final) e.Complete();
            else if (State is Closing) _closewaiters.Enqueue(e);
            else
            {
                _closewaiters.Enqueue(e);
                SetState(new Closing());
            }
        }

        /// <summary>
        /// For example, an error during Transmission is recorded in Errors and moves to Failed. A
        /// second error then finds Failed, is not recorded, and moves to Final.
        /// </summary>
        protected virtual void ProcessError(ErrorEvent e)
        {
            if (State is Final)
            {
                Warning($"E2213-55: SMTP client error [{e.Error?.GetType()?.Name}] ignored:", e.Error);
            }
            else if (State is Failed || State is Closing)
            {
                Status($"E2251-17: SMTP client error [{e.Error?.GetType()?.Name}] in state [{State}]:", e.Error);
                SetState(new Final());
            }
            else
            {
                Warning($"E2209-03: SMTP client [{this}] error [{e.Error?.GetType()?.Name}] in state [{State}]:", e.Error);
                _errors.Add(e.Error);
                SetState(new Failed(e.Error));
            }
        }

        /// <summary>
        /// With inside true the caller must be running inside an event handler, and with false it
        /// must be outside one; otherwise this throws.
        /// </summary>
        protected void ValidateEventProcessing(Boolean inside) { if (_machine.IsProcessing != inside) throw new InvalidOperationException($"E3094-02: [{this}] must{(inside ? "" : " not")} be in event-processing."); }
        readonly Machine _machine;
        readonly List<Exception> _errors = new List<Exception>();
        readonly Queue<WaitableEvent> _closewaiters = new Queue<WaitableEvent>();

        /// <summary>
        /// After each state change it logs when tracing is on, then calls the client's
        /// OnStateChanged.
        /// </summary>
        private class Machine : EventStateMachine<Object, StateBase>
        {
            private readonly SmtpClient01State _parent;

            public Machine(SmtpClient01State parent) : base(new Initial()) { _parent = parent; }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents || _parent.ShowState)
                {
                    Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}].", _parent, sold, snew);
                }
                _parent.OnStateChanged(sold, snew);
            }
            protected override void OnBeforeEventProcess(object e) => base.OnBeforeEventProcess(e);
            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents)
                {
                    Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}].", _parent, State, e);
                }
            }
        }
    }
}
