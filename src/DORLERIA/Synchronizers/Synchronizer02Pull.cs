/*
 * Runs pulls from the store on background tasks while keeping their state on the event loop. A
 * PullInitiateEvent starts a task when the pull side is idle, or marks one more pull as owed when
 * it is busy. Each task ends by queuing PullCompletedEvent, which either returns to idle or starts
 * the owed pull. A fetch pointer carried between pulls lets each fetch resume where the previous
 * one stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using static DORLERIA.Extensions.ChangeExtensions;
using DORLERIA.Interfaces;

using Common;

namespace DORLERIA.Synchronizers;

public abstract class Synchronizer02Pull : Synchronizer01State
{
    ///////////////////////////////////////////////////////////////////////////////////////////////
    // Pull processing...
    ///////////////////////////////////////////////////////////////////////////////////////////////
    private object? _fetchpointer;

    #region Properties

    private PullState _pullstate;
    public override long PullCounter => _pullcounter;
    private long _pullcounter;

    protected sealed override PullState SPull => _pullstate;

    #endregion

    /// <summary>
    /// Several requests during one pull collapse into a single follow-up: Working becomes Again,
    /// and Again absorbs any further requests.
    /// </summary>
    protected override void ProcessPullInitiate(PullInitiateEvent e)
    {
        switch (_pullstate)
        {
            case PullState.Inactive: // start pulling.
                SetPullState(PullState.Working);
                break;
            case PullState.Working: // startpulling again after this. 
                SetPullState(PullState.Again);
                break;
            default: // stop, again or other.
                break;
        }
    }

    protected override void OnPullCompleted()
    {
        base.OnPullCompleted();

        switch (this.SPull)
        {
            case PullState.Working:
                SetPullState(PullState.Inactive);
                break;
            case PullState.Again:
                this.SetPullState(PullState.Working);
                break;
        }
    }

    private void SetPullState(PullState snew)
    {
        if (_pullstate == snew)
            return;

        if (ShowState)
        {
            Log.Highlight("[{0,-30}] pulls [{1,-40}] ====> [{2}]", this, _pullstate, snew);
        }

        _pullstate = snew;

        switch (_pullstate)
        {
            // Only entering Working starts work, so a new task runs on each move from Inactive or
            // Again into Working.
            case PullState.Working: new Task(PullWork).Start(); break;
        }
    }

    private void PullWork()
    {
        try
        {
            PullSourceChanges();
        }
        catch (Exception e)
        {
            this.QueueEvent(new ErrorEvent(e));
        }
        // Completion and failures both go through the event queue, so state changes stay on
        // the event loop; the pull completes either way.
        this.QueueEvent(new PullCompletedEvent());
    }

    private void PullSourceChanges()
    {
        var filteredfeed = 0;
        // Throws if called from inside event processing; pulls run only on the task that
        // SetPullState starts.
        ValidateNotInEventProcessing();

        var sp = _fetchpointer;
        Trace("pull changes {0} ...", sp ?? "initial");
        // The store advances the local copy of the pointer, which is written back to the field
        // only after the loop.
        var src = Store.Fetch(ref sp);

        foreach (var cs in src)
        {
            if (ShouldChangeSetBeInstalled(cs))
            {
                InstallChangeSet(cs);
            }

            // Every fetched set is counted, whether installed or not. Interlocked is used because
            // PullCounter may be read on the event loop while this task increments it.
            Interlocked.Increment(ref _pullcounter);
            filteredfeed++;
        }

        if (_fetchpointer != sp)
        {
            _fetchpointer = sp;
            Trace("pull changes {0} completed {1} change-sets.", sp ?? "unknown", filteredfeed);
        }
        else
        {
            Trace("pull changes did not receive any change-sets.");
        }
    }
}
