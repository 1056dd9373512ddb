/*
 * Drives the spooler with a Common.EventStateMachine that takes object events and starts in
 * Initial. The constructor ties each event type to its Process method. Start moves Initial to
 * Searching, Completed moves Searching to Succeeded, and Error moves Searching to Failed. Any
 * other combination is logged as unhandled and left alone. Every state change goes back through
 * OnStateChanged, which calls the enter hooks that the later layers override.
 */
using QUASADEX.Interfaces;

using System;

namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  /// <summary>
  /// This class is used to manage stats of the spooler.
  /// It provides mechanism to change the current state of the spooler.
  /// </summary>
  internal abstract class ResultSpooler01State : ResultSpooler00Abstract
  {
    readonly Machine _machine;
    /// <summary>
    /// A nested machine that, when ShowEvents is set, logs after each event and each transition,
    /// and passes every transition back to its parent.
    /// </summary>
    class Machine : Common.EventStateMachine<object, ResultSpooler00Abstract.ResultSpoolerState>
    {
      readonly ResultSpooler01State _parent;
      public Machine(ResultSpooler01State parent) : base(new Initial())
      {
        this._parent = parent;
      }

      protected override void OnAfterEventProcess(object e)
      {
        base.OnAfterEventProcess(e);
        if (_parent.ShowEvents)
        {
          Common.Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, State, e);
        }
      }

      protected override void OnAfterStateChange(ResultSpoolerState sold, ResultSpoolerState snew)
      {
        base.OnAfterStateChange(sold, snew);
        if (_parent.ShowEvents)
        {
          Common.Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
        }

        // This is the only link from machine transitions to the spooler's enter-state hooks.
        _parent.OnStateChanged(sold, snew);
      }
    }

    protected virtual void OnStateChanged(ResultSpoolerState sold, ResultSpoolerState snew)
    {
      // Reads State after the change; it is the same as snew unless the machine has moved on
      // again.
      if (State is Searching)
      {
        OnEnterSearching();
      }
      else
      if (State is Completed completed)
      {
        OnEnterCompleted(completed);
      }
    }

    /// <summary>
    /// Returns the event it was given, so a caller can queue a waitable event and then wait on it
    /// in one expression.
    /// </summary>
    protected E QueueEvent<E>(E e)
    {
      _machine.QueueEvent(e);
      return (e);
    }

    protected void AddHandler<E>(Action<E> e) => _machine.AddHandler(e);

    protected ResultSpoolerState State => (_machine.State);
    protected void SetState(ResultSpoolerState snew) => _machine.SetState(snew);

    protected ResultSpooler01State()
    {
      // The machine must exist before any handler is registered, because AddHandler forwards to
      // it.
      _machine = new Machine(this);

      AddHandler<ResultSpooler00Abstract.StartEvent>(ProcessStart);
      AddHandler<ResultSpooler00Abstract.CaptureResultsEvent>(ProcessCaptureResults);
      AddHandler<ResultSpooler00Abstract.WaitEvent>(ProcessWait);
      AddHandler<ResultSpooler00Abstract.ReadResultsEvent>(ProcessReadResults);
      AddHandler<ResultSpooler00Abstract.CompletedEvent>(ProcessCompletedEvent);
      AddHandler<ResultSpooler00Abstract.ErrorEvent>(ProcessError);
    }

    protected override void ProcessStart(StartEvent e)
    {
      if (State is Initial)
      {
        SetState(new Searching());
      }
      else
      {
        ReportUnhandledEvent(e);
      }
    }

    protected override void ProcessCompletedEvent(CompletedEvent e)
    {
      if (State is Searching)
      {
        SetState(new Succeeded());
      }
      else
      {
        ReportUnhandledEvent(e);
      }
    }

    protected override void ProcessError(ErrorEvent e)
    {
      if (State is Searching)
      {
        SetState(new Failed(e.Error));
      }
      else
      {
        ReportUnhandledEvent(e);
      }
    }

    /// <summary>
    /// An event that arrives in the wrong state is logged but does not change the state, and
    /// nothing is thrown.
    /// </summary>
    protected void ReportUnhandledEvent(object e)
    {
      Common.Log.Warning("W3417-01: [{0}] unhandled event [{1}] in state [{2}].", this, e, State);
    }
  }
}
