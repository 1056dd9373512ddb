/*
 * Drives a catalog group through its states (Initial, Loading, Ready, Publishing, NotFound,
 * Failed, Final), which are held by a private event state machine, and every state change is made
 * by a handler that runs as a queued event. Requests such as initialize, get-table, refresh and
 * commit either complete at once or are parked in a waiter queue while a load or publication is in
 * flight. Each state change calls OnStateChanged. Here that completes the parked waiters on Failed
 * or Final and requeues them on Ready, so they are handled again against the new state. Subclasses
 * override it to start background loading and publishing.
 */
using System;
using Common;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
    internal abstract class CatalogGroup01State : CatalogGroup00
    {
        private readonly Machine _machine;
        /// <summary>
        /// Events parked until the group settles. They leave only through OnStateChanged, which
        /// fails them in Failed or Final and replays them in Ready.
        /// </summary>
        private readonly WaitableEventQueue<CatalogGroupWaitableEvent> _waiters;

        /// <summary>
        /// Returns the event it queued so a caller can chain a wait on it, as GetMembershipTable
        /// does with GetTableEvent.
        /// </summary>
        protected T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<T>(Action<T> a)
        {
            _machine.AddHandler(a);
        }

        protected sealed override CatalogGroupState State => _machine.State;
        protected void SetState(CatalogGroupState snew)
        {
            _machine.SetState(snew); 
        }

        protected bool IsProcessing => _machine.IsProcessing;

        /// <summary>
        /// Handlers are registered here and by each subclass constructor, keyed by event type. The
        /// machine starts in Initial.
        /// </summary>
        protected CatalogGroup01State(IExecutionTarget et) : base(et)
        {
            _machine = new Machine(this);
            _waiters = new WaitableEventQueue<CatalogGroupWaitableEvent>();

            AddHandler<InitializeEvent>(ProcessInitialize);
            AddHandler<CommitChangesEvent>(ProcessCommitChanges);
            AddHandler<GetTableEvent>(ProcessGetTable);
            AddHandler<RefreshEvent>(ProcessRefresh);
            AddHandler<ErrorEvent>(ProcessError);

            AddHandler<ClosingEvent>(ProcessClosing);
        }

        /// <summary>
        /// Runs after every state change through Machine.OnAfterStateChange, and overrides call
        /// this base first. Starting work for Loading and Publishing is left to subclasses.
        /// </summary>
        protected virtual void OnStateChanged(CatalogGroupState sold, CatalogGroupState snew)
        {
            switch (snew)
            {
                case Failed f:
                    _waiters.Complete(f.Error);
                    break;

                case Ready p:
                    // Replayed waiters are handled anew in Ready: a GetTableEvent then receives
                    // the table, and a RefreshEvent already marked WasQueued completes without
                    // starting another load.
                    _waiters.Requeue(e => QueueEvent(e));
                    break;

                case Final p:
                    _waiters.Complete(new InvalidOperationException("E3185-13: catalog group was closed."));
                    break;
            }
        }

        /// <summary>
        /// The first initialize moves Initial to Loading and waits for the load, and later ones
        /// wait alongside it. In Ready the event completes at once with no error, and in any state
        /// without a case it also completes without error.
        /// </summary>
        private void ProcessInitialize(InitializeEvent e)
        {
            var queued = false;
            Exception error = null;

            try
            {
                switch (State)
                {
                    case Initial s:
                        SetState(new Loading());
                        _waiters.Enqueue(e);
                        queued = true;
                        break;
            
                    case Loading s:
                        _waiters.Enqueue(e);
                        queued = true;
                        break;
            
                    case Ready s:
                        break;
                }
            }
            catch (Exception x)
            {
                error = x;
            }

            if (!queued)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// Touching the table starts a load if none has run. While loading or publishing, the event
        /// waits and is replayed on Ready, where it receives r.Table. In Failed it completes with
        /// the stored error. In NotFound, Final or any other state the thrown exception becomes its
        /// error through the catch.
        /// </summary>
        private void ProcessGetTable(GetTableEvent e)
        {
            Exception error = null;
            var queued = false;

            try
            {
                Initiate();

                if (State is Initial)
                {
                    SetState(new Loading());
                }

                switch (State)
                {
                    case Loading s:
                    case Publishing p:
                        _waiters.Enqueue(e);
                        queued = true;
                        break;

                    case Ready r:
                        e.Result = r.Table;
                        break;

                    case Failed f:
                        error = f.Error;
                        break;

                    default:
                        throw new InvalidOperationException($"E3185-11: catalog group table unavailable in state [{State}].");
                }
            }
            catch (Exception x)
            {
                error = x;
            }

            if (!queued)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// WasQueued tells a replayed refresh from a fresh one. Trace: a fresh refresh in an
        /// unmodified Ready moves to Loading and parks with WasQueued set; when the reload reaches
        /// Ready the waiter is replayed, sees WasQueued and completes. A refresh arriving during
        /// Loading counts the load already in flight. On a modified Ready it starts publishing the
        /// table and completes at once, without waiting for the publication.
        /// </summary>
        private void ProcessRefresh(RefreshEvent e)
        {
            Exception error = null;
            var queued = false;

            try
            {
                Initiate();

                switch (State)
                {
                    case Loading s:
                    case Publishing p:
                        e.WasQueued = true;
                        _waiters.Enqueue(e);
                        queued = true;
                        break;

                    case Ready r:
                        if (!e.WasQueued)
                        {
                            if (r.Modified)
                            {
                                SetState(StartPublishing(r.Table));
                            }
                            else
                            {
                                SetState(new Loading());
                                e.WasQueued = true;
                                _waiters.Enqueue(e);
                                queued = true;
                            }
                        }
                        break;

                    case Failed f:
                        error = f.Error;
                        break;

                    default:
                        throw new InvalidOperationException($"E3185-11: catalog group refresh unavailable in state [{State}].");
                }
            }
            catch (Exception x)
            {
                error = x;
            }
            
            if (!queued)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// Only a modified Ready publishes. An unmodified Ready completes the commit at once with
        /// no error, and every other state fails it with the thrown exception.
        /// </summary>
        private void ProcessCommitChanges(CommitChangesEvent e)
        {
            var queued = false;
            Exception error = null;

            try
            {
                switch (State)
                {
                    case Ready p:
                        if (p.Modified)
                        {
                            // Queued before the state changes, so a publication that fails at once
                            // completes it with the other waiters.
                            _waiters.Enqueue(e);
                            queued = true;
                            SetState(StartPublishing(p.Table));
                        }
                        else
                        { 
                        }
                        break;

                    default:
                        throw new InvalidOperationException($"E3185-12: catalog group commit failed in state [{State}].");
                }
            }
            catch (Exception x)
            {
                error = x;
            }

            if (!queued)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// The first error wins: once the group is Failed, later ErrorEvents leave the stored error
        /// unchanged.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            if (State is Failed f)
            {
                // ignore additional error in failed state.
            }
            else
            {
                SetState(new Failed(e.Error));
            }
        }

        /// <summary>
        /// Entering Final fails every parked waiter with an InvalidOperationException; a repeated
        /// closing changes nothing.
        /// </summary>
        private void ProcessClosing(ClosingEvent e)
        {
            if (State is Final f)
            {
                // ignore additional closing.
            }
            else
            {
                SetState(new Final());
            }
        }

        /// <summary>
        /// Routed through the event queue so the switch to Final is made by a handler, like every
        /// other state change.
        /// </summary>
        protected override void Closing()
        {
            base.Closing();
            QueueEvent(new ClosingEvent());
        }

        /// <summary>
        /// Turns a failure while building the publication descriptor into a Failed state instead of
        /// an exception, so callers can pass the result straight to SetState and the waiters are
        /// completed with that error. A null table asks CreateGroupPublication for a new group
        /// manifest.
        /// </summary>
        protected CatalogGroupState StartPublishing(Abstract.IMembershipTable table = null)
        {
            try
            {
                return new Publishing(CreateGroupPublication(table));
            }
            catch (Exception x)
            {
                return new Failed(x);
            }
        }

        private void Initiate()
        {
            if (State is Initial s)
            {
                SetState(new Loading());
            }
        }

        /// <summary>
        /// Background workers call this with false to assert they run outside event processing. The
        /// exception names the instance.
        /// </summary>
        protected void ValidateEventProcessing(bool inside)
        {
            if (_machine.IsProcessing != inside)
            {
                throw new InvalidOperationException($"E3185-09: [{this}] must{(inside ? "" : " not")} be in event-processing.");
            }
        }

        /// <summary>
        /// Wraps the generic machine with logging and forwards every state change to the parent's
        /// OnStateChanged, from which waiters and background work are driven.
        /// </summary>
        private class Machine : EventStateMachine<object, CatalogGroupState>
        {
            public Machine(CatalogGroup01State parent) : base(new Initial())
            {
                _parent = parent;
            }

            private readonly CatalogGroup01State _parent;

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents)
                {
                    Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, State, e);
                }
            }

            protected override void OnAfterStateChange(CatalogGroupState sold, CatalogGroupState snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents || _parent.ShowState)
                {
                    Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
                }
                // Called after the log line, so a transition is logged before the follow-up work
                // it triggers.
                _parent.OnStateChanged(sold, snew);
            }
        }
    }
}
