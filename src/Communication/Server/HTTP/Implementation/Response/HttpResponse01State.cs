/*
 * Drives the response through a state machine that starts in Initial. Events queued with
 * QueueEvent go to handlers registered through AddHandler. State changes made by those handlers or
 * by SetState are logged when tracing is on and then passed to OnStateChanged. A CleanupEvent,
 * whose handler is registered by the constructor, moves the response to Final, and entering Final
 * runs OnCleanup.
 */
using Communication.Diagnostics;
using Communication.Server.HTTP.Abstract;
using Common;
using System;

namespace Communication.Server.HTTP.Implementation.Response
{
    /// <summary>
    /// This base implementation implements the HTTP response state. 
    /// </summary>
    public abstract class HttpResponse01State : HttpResponse00Abstract
    {
        private readonly Machine _machine;

        protected override StateBase State => _machine.State;

        /// <summary>
        /// Set the response state.
        /// </summary>
        protected void SetState(StateBase snew)
        {
            // Taken so that AddHeader and SetCookie, which test State under the same lock, do not
            // interleave with a state change.
            lock (StateLock)
            {
                _machine.SetState(snew);
            }
        }

        /// <summary>
        /// Queue a response event.
        /// </summary>
        protected override T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            // Returns the same instance so a caller can wait on a waitable event after queuing it,
            // as WriteContent does.
            return e;
        }

        /// <summary>
        /// Add response event handler.
        /// </summary>
        protected void AddHandler<T>(Action<T> a)
        {
            _machine.AddHandler(a);
        }

        /// <summary>
        /// State machine for the response. 
        /// </summary>
        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly HttpResponse01State _parent;

            public Machine(HttpResponse01State parent) : base(new Initial())
            {
                _parent = parent;
            }

            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);

                if (_parent.ShowEvents || _parent.ShowState)
                {
                    Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}].", _parent, sold, snew);
                }

                // Hands every transition to the response, where entering Final triggers cleanup.
                _parent.OnStateChanged(sold, snew);
            }

            protected override void OnBeforeEventProcess(object e)
            {
                base.OnBeforeEventProcess(e);
            }

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);

                if (_parent.ShowEvents)
                {
                    Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}].", _parent, State, e);
                }
            }
        }

        public HttpResponse01State()
        {
            _machine = new Machine(this);

            // Registered here so that every response, whatever its subclass, can be closed by
            // queuing a CleanupEvent.
            AddHandler<CleanupEvent>(ProcessCleanup);
        }

        /// <summary>
        /// Change state process.
        /// </summary>
        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
            // Any transition into Final, from whichever state, runs OnCleanup once for that
            // transition.
            if (snew is Final)
            {
                OnCleanup();
            }
        }

        /// <summary>
        /// Response asked to cleanup.
        /// </summary>
        private void ProcessCleanup(CleanupEvent e)
        {
            SetState(new Final());
        }

        protected void ReportUnhandledEvent(object e)
        {
            Log.Warning("E3153-09: HTTP response [{0}] state [{1}] event [{2}] unhandled.", this, State, e);
        }
    }
}
