/*
 * Lays the common ground for every synchronizer layer: identity and tracing, the abstract members
 * a concrete synchronizer supplies, and the marker classes for lifecycle states and queued events
 * that the derived state machine switches on. Derived layers implement Start, Push and Stop and
 * decide which pulled change sets to install. They also hook the virtual OnEnter and
 * OnPullCompleted methods, which do nothing here.
 */
using System.Diagnostics;
using System.Threading;

using DORLERIA.Changes;
using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;

using Common;

using static System.Enum;

using static DORLERIA.Extensions.ChangeExtensions;
using System;

namespace DORLERIA.Synchronizers;

public abstract class Synchronizer00Abstract: ISynchronizer, IServiceProvider, IDisposable
{
    #region Properties
    /// <summary>
    /// This counter is shared across all instances. Interlocked.Increment in the constructor gives
    /// each instance a distinct sequence number, starting at 1, which ToString shows.
    /// </summary>
    private static int _seqseed = 0;
    private int _sequence;

    public abstract string Name { get; }
    public abstract bool IsLoaded { get; }

    public abstract ISynchronizerCollection Collection { get; }
    public virtual AttributeName? BindingName => null;
    public virtual IInterchange? Interchange => null;
    public string[] Path => Collection.Path;
    public abstract object? Repository { get; }
    public abstract IChangeSetStore Store { get; }
    /// <summary>
    /// This is a cast, not a type test, so a host that does not implement INamespaceIO makes every
    /// IO access throw InvalidCastException.
    /// </summary>
    public INamespaceIO IO => (INamespaceIO) Collection.Host;
    public string URI => Store.Location;
    /// <summary>
    /// Both flags call IsTraceEnabled on each access, unlike ShowChangeSet, which is read once per
    /// instance at construction.
    /// </summary>
    public bool ShowState => ClassTrace.IsTraceEnabled(typeof(SynchronizerStateTraceFlag));
    public bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(SynchronizerEventsTraceFlag));
    protected abstract PullState SPull { get; }
    public abstract long PullCounter { get; }
    protected abstract TimerScheduler Scheduler { get; }

    #endregion

    #region Operation

    protected Synchronizer00Abstract() => _sequence = Interlocked.Increment(ref _seqseed);

    /// <summary>
    /// Passed to the scheduler as the delay after which a pending aggregate change set is flushed.
    /// </summary>
    protected const double AggregateFlushInterval = 1;

    public override string ToString() => GetType().Name + "(" + _sequence.ToString() + ")";

    /// <summary>
    /// Logs nothing unless Verbose is set on this instance. Messages are prefixed with ToString
    /// padded to 30 characters so the log columns line up.
    /// </summary>
    protected void Trace(string format, params object[] args)
    {
        if (Verbose)
        {
            Log.Debug("[" + ToString().PadRight(30) + "] " + format, args);
        }
    }

    protected bool ShowChangeSet = ClassTrace.IsTraceEnabled(typeof(NamespaceChangeSetTraceFlag));

    protected void TraceChangeSet(ChangeSet? cset, string message)
    {
        if (ShowChangeSet)
        {
            Log.CreateHighlight().WithHeader("[{0,-30}] {1}", this, message).WithData(cset?.ToXml()).Submit();
        }
    }

    protected void Warning(string format, params object[] args)
    {
        Log.Warning(format, args);
    }

    public abstract object GetService(Type stype);

    public event EventHandler? Loaded;

    public bool Verbose = false;

    public abstract void Start();
    public abstract void Push(ChangeSet cset);
    public abstract void Stop();

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Raised with the synchronizer as sender; the state layer calls this from OnLoaded when it
    /// reaches Running.
    /// </summary>
    protected void TriggerLoaded() => Loaded?.Invoke(this, new EventArgs());

    /// <summary>
    /// The state and event types carry no data, except PushEvent and ErrorEvent. Handlers tell them
    /// apart by runtime type, and ToString yields the class name for logs.
    /// </summary>
    protected abstract class SynchronizerState
    {
        public override string ToString() => GetType().Name;
    }

    protected class Initial : SynchronizerState
    {
    }

    protected class Loading : SynchronizerState
    {
    }

    protected class Running : SynchronizerState
    {
    }

    protected class Stopping : SynchronizerState
    {
    }

    protected class Final : SynchronizerState
    {
    }

    protected abstract class SynchronizerEvent
    {
        public override string ToString() => GetType().Name;
    }

    protected class StartEvent : SynchronizerEvent
    {
    }

    protected class StopEvent : SynchronizerEvent
    {
    }

    protected class DisposeEvent : SynchronizerEvent
    {
    }

    #endregion

    #region Event Processing
    ///////////////////////////////////////////////////////////////////////////////////////////////
    // Event API...
    ///////////////////////////////////////////////////////////////////////////////////////////////
    protected class PushEvent : SynchronizerEvent
    {
        public readonly ChangeSet CS;

        public PushEvent(ChangeSet cs)
        {
            CS = cs;
        }
    }

    protected class PullInitiateEvent : SynchronizerEvent
    {
    }

    protected class PullCompletedEvent : SynchronizerEvent
    {
    }

    protected class ErrorEvent : SynchronizerEvent
    {
        public readonly Exception Error;

        public ErrorEvent(Exception error)
        {
            this.Error = error;
        }
    }

    protected class FlushAggregateEvent : SynchronizerEvent
    {
    }

    #endregion

    /// <summary>
    /// Inactive is 0, so an unset pull-state field starts out inactive. Again records that another
    /// pull was requested while one was running.
    /// </summary>
    protected enum PullState { Inactive = 0, Working, Again, Stop };

    ///////////////////////////////////////////////////////////////////////////////////////////////
    // Event Processing...
    ///////////////////////////////////////////////////////////////////////////////////////////////
    protected abstract void ProcessPullInitiate(PullInitiateEvent e);

    ///////////////////////////////////////////////////////////////////////////////////////////////
    // Namespace API...
    ///////////////////////////////////////////////////////////////////////////////////////////////
    protected abstract bool ShouldChangeSetBeInstalled(ChangeSet cset);
    /// <summary>
    /// Called from the pull task for each fetched change set that ShouldChangeSetBeInstalled
    /// accepts, outside event processing.
    /// </summary>
    protected abstract void InstallChangeSet(ChangeSet cset);
    protected virtual void OnEnterLoading() { }
    protected virtual void OnPullCompleted() {}
    protected virtual void OnEnterStopping() {}
    protected virtual void OnEnterFinal() {}
}
