/*
 * Wraps an event state machine so each queued event is handled, one at a time, by the handler
 * registered for its type. State changes reach subclasses through OnStateChanged. Derived
 * constructors register their handlers after this constructor has created the machine, so the
 * machine exists when they do.
 */
using Common;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract class FrontendProxy01State : FrontendProxy00
    {
        /// <summary>
        /// Starts in Initial. Its overrides log after each event and each state change, and forward
        /// state changes to the owning proxy.
        /// </summary>
        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly FrontendProxy01State _parent;

            public Machine(FrontendProxy01State parent)
                : base(new Initial())
            {
                _parent = parent;
            }

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents) Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, State, e);
            }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents || _parent.ShowState) Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
                _parent.OnStateChanged(sold, snew);
            }
        }

        private readonly Machine _machine;

        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
        }

        protected sealed override StateBase State
        {
            get { return _machine.State; }
        }

        protected void SetState(StateBase snew)
        {
            _machine.SetState(snew);
        }

        /// <summary>
        /// Returns the same event so the caller can keep it, for example to wait on a
        /// RouteAddEvent.
        /// </summary>
        protected T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<E>(System.Action<E> a)
        {
            _machine.AddHandler(a);
        }

        public FrontendProxy01State()
        {
            _machine = new Machine(this);
        }

        /// <summary>
        /// Only a call made in Initial changes state, so the Initial-to-Active change happens at
        /// most once.
        /// </summary>
        protected void EnsureActive()
        {
            if (State is Initial) SetState(new Active());
        }
    }
}
