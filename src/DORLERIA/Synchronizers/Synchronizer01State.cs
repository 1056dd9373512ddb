/*
 * Turns the synchronizer into an event-driven state machine. Start, Stop, Dispose, store
 * notifications and pull results all become events queued on a private Machine. Its handlers move
 * the lifecycle from Initial through Loading and Running to Stopping and Final. Each state change
 * flows back through OnStateChanged into the virtual hooks, so subclasses can start loading,
 * report loaded and unregister on Final without touching the machine. This layer also holds a push
 * filter that drops echoes and repeated change-set IDs, and guards that pin methods to inside or
 * outside event processing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using Common;

using static DORLERIA.Extensions.ChangeExtensions;
using System.Collections.Generic;

namespace DORLERIA.Synchronizers;

public abstract class Synchronizer01State : Synchronizer00Abstract, IDisposable
{
    #region Event Administration

    private readonly Machine _machine;

    /// <summary>
    /// Handlers are registered per event type; push and flush events get their handlers in the
    /// store layer's constructor, which runs after this one.
    /// </summary>
    public Synchronizer01State()
    {
        _machine = new(this);

        AddHandler<StartEvent>(ProcessStart);
        AddHandler<ErrorEvent>(ProcessError);
        AddHandler<PullInitiateEvent>(ProcessPullInitiate);
        AddHandler<PullCompletedEvent>(ProcessPullCompleted);

        AddHandler<StopEvent>(ProcessStop);
        AddHandler<DisposeEvent>(ProcessDispose);
    }

    protected void AddHandler<E>(Action<E> a) => _machine.AddHandler(a);

    protected T QueueEvent<T>(T e)
    {
        _machine.QueueEvent(e!);
        return e;
    }

    protected SynchronizerState State => _machine.State;

    private void SetState(SynchronizerState newstate) => _machine.SetState(newstate);

    #endregion

    public ChangeFilter? Filter { get; set; }
    public override bool IsLoaded => State is Running;
    public override string Name => GetType().Name + "#" + GetHashCode();

    #region SynchronizerEvent handler
    ///////////////////////////////////////////////////////////////////////////////////////////////
    // Start Processing...
    ///////////////////////////////////////////////////////////////////////////////////////////////
    public override void Start() => this.QueueEvent(new StartEvent());

    public override void Stop() => this.QueueEvent(new StopEvent());

    /// <summary>
    /// Stopping is not dispatched here; ProcessStop calls OnEnterStopping itself, right after the
    /// state change.
    /// </summary>
    protected virtual void OnStateChanged(SynchronizerState sold, SynchronizerState snew)
    {
        if (snew is Loading)
            OnEnterLoading();
        else if (snew is Running)
            OnLoaded();
        else if (snew is Final)
            OnEnterFinal();
    }

    private void ProcessStart(StartEvent e)
    {
        switch (this.State)
        {
            case Initial _:
                this.SetState(new Loading());
                break;
            default:
                ReportUnhandledEvent(e);
                break;
        }
    }

    /// <summary>
    /// OnPullCompleted runs first in every state, so the pull bookkeeping advances even when the
    /// event is then reported as unhandled. The first pull to complete during Loading is what makes
    /// the synchronizer Running.
    /// </summary>
    private void ProcessPullCompleted(PullCompletedEvent e)
    {
        this.OnPullCompleted();

        if (this.State is Loading)
        {
            this.SetState(new Running());
            return;
        }
        else if (this.State is Running)
        {
            return;
        }
        else if (this.State is Final)
        {
            return;
        }
        else ReportUnhandledEvent(e);
    }

    private void ProcessError(ErrorEvent e)
    {
        Log.CreateError().WithHeader(
            "E2446-21: DORLERIA synchronizer [{0}] error [{1}] in state [{2}]:",
            this, e.Error?.GetType()?.Name, this.State).WithExceptionData(e.Error).Submit();
    }

    private void ProcessStop(StopEvent e)
    {
        if (this.State is Running)
        {
            this.SetState(new Stopping());
            this.OnEnterStopping();

            return;
        }
        else ReportUnhandledEvent(e);
    }

    /// <summary>
    /// Disposing a Running synchronizer only queues a StopEvent; a further DisposeEvent, arriving
    /// in Stopping, is needed to reach Final. In Initial or Loading, the event is reported as
    /// unhandled.
    /// </summary>
    private void ProcessDispose(DisposeEvent e)
    {
        if (this.State is Running) // Ringing down.
        {
            this.QueueEvent(new StopEvent());
            return;
        }
        else if (this.State is Stopping) // Everybody has quit.
        {
            this.SetState(new Final());
            return;
        }
        else ReportUnhandledEvent(e);
    }

    protected override void OnEnterFinal()
    {
        base.OnEnterFinal();
        this.UnRegisterNamespaceEvents();
        Collection.Host.QueueEvent(new SynchronizerTerminatedEvent(this));
    }

    protected virtual void OnLoaded()
    {
        this.Trace("loaded {0} initial changes from [{1}]{2}.", this.PullCounter, this.Store, this.Path.Length == 0 ? string.Empty : " to " + this.Path.ToPath().Quote());
        TriggerLoaded();
    }

    #endregion

    #region Processing

    /// <summary>
    /// Returns null to drop a change set whose source is this synchronizer's own store, or whose ID
    /// was already seen. A set without an ID gets a random one first so it can be tracked, and a
    /// set that survives is cut down to this synchronizer's path when it has one.
    /// </summary>
    protected virtual ChangeSet? PushFilter(ChangeSet cset)
    {
        if (cset.Source == Store)
        {
            return null;
        }

        if (cset.ID == null)
        {
            this.Warning("W2106-08: assigning a random changeset identifier.");
            cset = cset.WithRandomID();
        }

        lock (_lockobj)
        {
            // HashSet.Add returns false for an ID already recorded, so only the first arrival of
            // each ID passes.
            if (!_csids.Add(cset.ID)) // in-memory suppression of duplicate changesets.
            {
                return null;
            }
        }

        if (Path.Length != 0)
            cset = cset.FilterPath(Path);

        return cset;
    }

    protected void ReportUnhandledEvent(object e) => Log.Warning("[{0,-30}] state [{1}] event [{2}] unhandled.", this, this.State, e);

    protected void ValidateInEventProcessing()
    {
        if (!_machine.IsProcessing)
            throw new InvalidOperationException("E2135-11: Method must not be invoked outside of event processing.");
    }

    protected void ValidateNotInEventProcessing()
    {
        if (_machine.IsProcessing)
            throw new InvalidOperationException("E2135-12: method must be invoked outside of event processing.");
    }

    /// <summary>
    /// Only a task that ended with an exception produces an event; p maps that AggregateException
    /// to the event to queue.
    /// </summary>
    private void HandleTaskError(Task t, Func<Exception, SynchronizerEvent> p)
    {
        if (t.Exception != null)
        {
            var e = p.Invoke(t.Exception);
            this.QueueEvent(e);
        }
    }

    /// <summary>
    /// Store notifications are turned into PullInitiateEvents, so each change the store announces
    /// leads to a pull.
    /// </summary>
    protected void RegisterNamespaceEvents()
    {
        if (this.IO is INamespaceEvents nev)
        {
        }
        else
        {
            Log.Warning("[{0}] event source [{1}] does not support events.", this, this.IO);
        }

        if (Store != null)
        {
            Store.Notify += this.S_Notify;
        }
        else
        {
            this.Warning("W2351-03: store notification handler was not bound.");
        }
    }

    private void UnRegisterNamespaceEvents()
    {
        if (this.IO is INamespaceEvents nev)
        {
        }
        if (Store != null)
        {
            Store.Notify -= this.S_Notify;
        }
    }

    private void S_Notify(object sender, EventArgs e) => this.QueueEvent(new PullInitiateEvent());

    private void N_Completed(object sender, NamespaceEventArgs e) => Push(e.ChangeSet);

    #endregion

    private object _lockobj = new();
    private HashSet<string> _csids = []; // change-set identifiers in memory.

    /// <summary>
    /// Disposal is queued as an event rather than applied directly, so its state change happens on
    /// the event loop like every other transition.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        this.QueueEvent(new DisposeEvent());
        base.Dispose(disposing);
    }

    /// <summary>
    /// The checks run in order. A type this synchronizer satisfies, object for example, returns the
    /// synchronizer itself; otherwise a type the store satisfies returns the store, and any other
    /// type returns null.
    /// </summary>
    public override object GetService(Type stype)
    {
        if (stype.IsAssignableFrom(GetType()))
            return this;
        else if (stype.IsAssignableFrom(Store.GetType()))
            return this.Store;
        else
            return null;
    }

    private class Machine : EventStateMachine<object, SynchronizerState>
    {
        private readonly Synchronizer01State _parent;

        public Machine(Synchronizer01State parent) : base(new Initial()) => _parent = parent;

        /// <summary>
        /// Logs the transition when state or event tracing is on, then hands it to the
        /// synchronizer's OnStateChanged hooks.
        /// </summary>
        protected override void OnAfterStateChange(SynchronizerState sold, SynchronizerState snew)
        {
            base.OnAfterStateChange(sold, snew);

            if (_parent.ShowEvents || _parent.ShowState)
            {
                Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
            }

            _parent.OnStateChanged(sold, snew);
        }

        /// <summary>
        /// The log line pairs the lifecycle state with the pull state, for example Running:Working.
        /// </summary>
        protected override void OnAfterEventProcess(object e)
        {
            base.OnAfterEventProcess(e);

            if (_parent.ShowEvents)
            {
                Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, this.State?.ToString() + ":" + _parent.SPull.ToString(), e);
            }
        }
    }

}
