/*
 * Defines the abstract machine for spooling search results: the spooler states, the events that
 * drive it, and the hooks that the layered subclasses fill in. The states run from Initial through
 * Searching to a terminal Completed, which is either Succeeded or Failed. Events are queued
 * through the state layer and sent to the matching Process method. Wait and ReadResults events are
 * waitable, so a caller can block until the spooler completes them. The properties declared here
 * give the catalog, the search manager, the search keys and the rating objects that the search and
 * rating layers need.
 */
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;

using Common;

using System;
using System.Collections.Generic;

using static QUASADEX.Commands.Database.Parameters.RecordSetPaginationParameters;

namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  /// <summary>
  /// The purpose of this class is to define the abstract machine for spooling search results.
  /// </summary>
  internal abstract class ResultSpooler00Abstract
  {
    #region SPOOLER EVENTS
    /// <summary>
    /// Each Process method handles exactly one event type, and the state layer's constructor
    /// registers it as that type's handler.
    /// </summary>
    protected abstract void ProcessStart(StartEvent e);
    protected abstract void ProcessCaptureResults(CaptureResultsEvent e);
    protected abstract void ProcessReadResults(ReadResultsEvent e);
    protected abstract void ProcessCompletedEvent(CompletedEvent e);
    protected abstract void ProcessWait(WaitEvent e);
    protected abstract void ProcessError(ErrorEvent e);
    #endregion

    #region INTERNAL PROPERTIES
    /// <summary>
    /// This is checked on every read, and the state machine uses it to decide whether to log each
    /// processed event and state change.
    /// </summary>
    protected bool ShowEvents => Common.ClassTrace.IsTraceEnabled(typeof(CatalogResultSpoolerEventsTraceFlag));
    /// <summary>
    /// Because this is constant false, Trace never writes anything.
    /// </summary>
    protected bool Verbose => false;
    #endregion

    #region INTERNAL CLASSES
    protected abstract class ResultSpoolerState
    {
      public override string ToString() => GetType().Name;
    }
    #endregion

    #region TERMINAL STATES
    /// <summary>
    /// A terminal state that carries the outcome; Error is null for Succeeded and holds the
    /// reported exception for Failed.
    /// </summary>
    protected abstract class Completed : ResultSpoolerState
    {
      public abstract Exception Error { get; }
    }

    protected class Succeeded : Completed
    {
      public override Exception Error => null;
    }

    protected class Failed : Completed
    {
      readonly Exception _error;
      public override Exception Error => _error;

      public Failed(Exception error)
      {
        _error = error;
      }
    }
    #endregion

    #region STATES
    protected class Initial : ResultSpoolerState { }
    protected class Searching : ResultSpoolerState { };
    #endregion

    #region SPOOLER EVENTS (E)
    protected abstract class ResultSpoolerEvent
    {
      public override string ToString() => GetType().Name;
    }

    protected class StartEvent : ResultSpoolerEvent { } // to start all searches.

    protected class CompletedEvent : ResultSpoolerEvent { } // indicate that all stores have been searched.

    /// <summary>
    /// These derive from Common.WaitableEvent, so whoever queues one can wait on it until a handler
    /// calls Complete.
    /// </summary>
    protected abstract class ResultSpoolerWaitableEvent : Common.WaitableEvent
    {
      public override string ToString() => GetType().Name;
    }

    protected class WaitEvent : ResultSpoolerWaitableEvent { } // to indicate that the user wants to know when the searching is complete, results available.

    protected class CaptureResultsEvent : ResultSpoolerEvent // to indicate that a catalog search produced some results.
    {
      public readonly ICatalogSearchObject SearchObject;
      public readonly CatalogResultItemSource Source;
      public CaptureResultsEvent(ICatalogSearchObject sobject, CatalogResultItemSource source)
      {
        // A null search object or result source is rejected here, before the event can be queued.
        this.SearchObject = sobject ?? throw new ArgumentNullException();
        this.Source = source ?? throw new ArgumentNullException();
      }
    }

    protected class ReadResultsEvent : ResultSpoolerWaitableEvent // a request to read a sorted list of results.
    {
      public readonly Commands.Database.Parameters.RecordSetPaginationParameters Pagination;
      /// <summary>
      /// This stays unset until ProcessReadResults fills it, just before it completes the event.
      /// </summary>
      public CatalogResultItem[] Result;

      public int Skip => Pagination.Skip;
      public int Top => Pagination.Top;

      public ReadResultsEvent(Commands.Database.Parameters.RecordSetPaginationParameters pagination)
      {
        Pagination = pagination;
      }
    }

    protected class ErrorEvent : ResultSpoolerEvent // to indicate a failure.
    {
      public readonly Exception Error;
      public ErrorEvent(Exception error)
      {
        Error = error;
      }
    }
    #endregion

    #region INTERFACE
    protected abstract ICubeStorage Catalog { get; }
    protected abstract ICatalogSearchManager Manager { get; }
    /// <summary>
    /// These digests identify the searches; the arguments layer uses each one's content, not its
    /// array reference.
    /// </summary>
    protected abstract IEnumerable<byte[]> SearchKeys { get; }

    protected abstract IRatingAgency RatingAgency { get; }
    public abstract int ResultCount { get; }

    protected void Warning(string message, params object[] data) => Common.Log.CreateWarning().WithHeader(message).WithData(data).Submit();
    /// <summary>
    /// Builds a debug line that pads the spooler name to 30 characters, but only when Verbose is
    /// set.
    /// </summary>
    protected void Trace(string message) { if (Verbose) Common.Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit(); }

    protected abstract IRatingAgency CreateRatingAgency();
    protected abstract IRatingAgent CreateRatingAgent();

    public override string ToString() => GetType().Name;

    /// <summary>
    /// The state layer calls these hooks after a transition into Searching or into a Completed
    /// state.
    /// </summary>
    protected virtual void OnEnterSearching() { }
    protected virtual void OnEnterCompleted(Completed state) { }
    #endregion
  }
}
