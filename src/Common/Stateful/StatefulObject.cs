using System;

namespace Common.Stateful
{
    /// <summary>
    /// Base of the event-driven objects: events are queued and handled one at a time, in queue
    /// order, by the handlers registered for their type (and base types), and handlers move the
    /// object from state to state. The object starts in <see cref="Initial"/>.
    /// </summary>
    /// <remarks>
    /// A state change calls OnExitState for the old state, OnEnterState for the new one and then
    /// OnStateChanged, all with State already set to the new state. A new state of the same type
    /// as the current one is no change. A waitable event that no handler takes is completed with
    /// an error.
    /// </remarks>
    public abstract class StatefulObject : IDisposable
    {
        public abstract class StateBase
        {
            public override string ToString() => GetType().Name;
        }

        public class Initial : StateBase
        {
        }

        public class Final : StateBase
        {
        }

        public abstract class EventBase
        {
            public override string ToString() => GetType().Name;
        }

        public abstract class WaitableEventBase : WaitableEventAsyncResult
        {
        }

        public abstract class WaitableEventTaskBase<T> : WaitableEventTask<T>
        {
        }

        /// <summary>
        /// Waitable event that carries its parameters in and its result out.
        /// </summary>
        public abstract class WaitableEventTaskBase<T, U> : WaitableEventTaskBase<U>
        {
            public T Parameters { get; }

            protected WaitableEventTaskBase(T parameters)
            {
                Parameters = parameters;
            }
        }

        private readonly Machine _machine;

        protected StatefulObject()
        {
            _machine = new Machine(this);
        }

        public StateBase State => _machine.State;

        /// <summary>
        /// True on the thread that is handling this object's events.
        /// </summary>
        protected bool IsProcessing => _machine.IsProcessing;

        protected virtual bool ShowEvents => false;

        protected virtual bool ShowState => false;

        protected virtual bool Verbose => false;

        /// <summary>
        /// Lets frequent events, such as ticks, stay out of the event trace.
        /// </summary>
        protected virtual bool ShouldShowEvent(object e) => true;

        public override string ToString() => GetType().Name;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops event processing; events queued later are dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _machine.Dispose();
        }

        protected void AddHandler<T>(Action<T> handler) => _machine.AddHandler(handler);

        /// <summary>
        /// Queues the event and returns it, so the caller can wait on it or read its task.
        /// </summary>
        protected T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void SetState(StateBase snew) => _machine.SetState(snew);

        protected virtual void OnEnterState(StateBase snew)
        {
        }

        protected virtual void OnExitState(StateBase sold)
        {
        }

        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
        }

        protected void EnsureIsProcessing()
        {
            if (!IsProcessing)
                throw new InvalidOperationException($"E4055-21: [{this}] must be in event-processing.");
        }

        protected void EnsureNotProcessing()
        {
            if (IsProcessing)
                throw new InvalidOperationException($"E4055-22: [{this}] must not be in event-processing.");
        }

        protected void ReportUnhandledEvent(object e)
        {
            Warning(true, $"W4055-23: event [{e}] was not handled in state [{State}].");
        }

        protected void Trace(bool t, string f, params object[] data)
        {
            if (t)
                SubmitLog(Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, f).WithData(data));
        }

        protected void Trace(bool onlylogit, LogSeverity severity, string f, params object[] data)
        {
            if (onlylogit)
                SubmitLog(Log.Create(severity).WithHeader("[{0,-30}] {1}", this, f).WithData(data));
        }

        protected void Trace(string message, params object[] data) => Trace(Verbose, message, data);

        protected void Warning(bool displaystate, string f, params object[] data)
        {
            if (displaystate)
                SubmitLog(Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, f).WithData(data));
        }

        protected void Warning(string message, params object[] data) => Warning(true, message, data);

        /// <summary>
        /// Every trace and warning of this object goes out here.
        /// </summary>
        protected virtual void SubmitLog(ILogMessageTemplate log)
        {
            log.Submit();
        }

        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly StatefulObject _parent;

            public Machine(StatefulObject parent) : base(new Initial())
            {
                _parent = parent;
            }

            public override string ToString() => _parent.ToString();

            protected override void OnBeforeEventProcess(object e)
            {
                base.OnBeforeEventProcess(e);
                if (_parent.ShowEvents && _parent.ShouldShowEvent(e))
                    _parent.Trace(true, $"state [{State,-40}] ----- [{e}]");
            }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                _parent.Trace(_parent.ShowState || _parent.ShowEvents, $"state [{sold,-40}] ====> [{snew}]");
                _parent.OnExitState(sold);
                _parent.OnEnterState(snew);
                _parent.OnStateChanged(sold, snew);
            }
        }
    }
}
