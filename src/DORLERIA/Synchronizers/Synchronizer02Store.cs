/*
 * Adds the push side. Pushed change sets are queued as events and merged into a pending aggregate
 * when they allow it. Each set is published to the store once, after any dynamic content has been
 * committed through the namespace. The IDs of published sets are remembered, so the pull side does
 * not install this synchronizer's own changes back. Entering Loading registers for store
 * notifications and queues the first pull. Entering Stopping flushes the pending aggregate, and
 * that flush queues the DisposeEvent that takes the machine to Final.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static DORLERIA.Extensions.ChangeExtensions;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;

using Common;

namespace DORLERIA.Synchronizers;

public abstract class Synchronizer02Store : Synchronizer02Pull
{
    #region Constructor

    protected Synchronizer02Store()
    {
        _stored = [];

        this.AddHandler<PushEvent>(this.ProcessPush);
        this.AddHandler<FlushAggregateEvent>(this.ProcessFlushAggregate);
    }

    #endregion

    #region Properties

    private ChangeSet? _aggregatecs;
    /// <summary>
    /// Locked on every use, because the pull task reads it while the event loop adds to it.
    /// </summary>
    private HashSet<string> _stored;

    #endregion

    #region Methods

    protected override void OnEnterLoading() // Event handler.
    {
        base.OnEnterLoading();
        RegisterNamespaceEvents();
        this.QueueEvent(new PullInitiateEvent());
    }

    protected override bool ShouldChangeSetBeInstalled(ChangeSet cset)
    {
        lock (_stored)
        {
            return !_stored.Contains(cset.ID);
        }
    }

    protected override void OnEnterStopping()
    {
        base.OnEnterStopping();
        this.QueueEvent(new FlushAggregateEvent());
    }

    private void ProcessPush(PushEvent e)
    {
        var cs = e.CS;

        TraceChangeSet(cs, $"M2444-55: SYNC change {cs.ID.To20String()} push ...");

        try
        {
            // AggregateChange is an iterator, so nothing in it runs until it is enumerated; ToList
            // drains it before any store call. It yields either no change set or one.
            foreach (var aggregatedcs in AggregateChange(cs).ToList())
                StoreChangeSet(aggregatedcs);
        }
        catch (Exception t)
        {
            this.QueueEvent(new ErrorEvent(t));
        }
    }

    private void ProcessFlushAggregate(FlushAggregateEvent e)
    {
        try
        {
            if (_aggregatecs is { } cs)
            {
                // The field is cleared before storing, so a failed store cannot leave the same
                // aggregate pending for another flush.
                _aggregatecs = null;
                cs.Freeze();
                Scheduler.CancelTimeout(this);
                StoreChangeSet(cs);
            }

            if (State is Stopping)
            {
                QueueEvent(new DisposeEvent());
            }
        }
        catch (Exception t)
        {
            this.QueueEvent(new ErrorEvent(t));
        }
    }

    private void StoreChangeSet(ChangeSet tobestored)
    {
        bool first;

        lock (_stored)
        {
            // The ID is recorded before publishing, and a later set with the same ID gets a
            // warning and is not published.
            first = _stored.Add(tobestored.ID);
        }

        if (first)
        {
            tobestored = CommitDynamicContent(tobestored);
            this.Store.Publish(tobestored);
            TraceChangeSet(tobestored, $"M2444-05: SYNC change {tobestored.ID.To20String()} published.");
        }
        else
        {
            Warning($"W2444-10: SYNC change {tobestored.ID.To20String()} was already stored.");
        }
    }

    private ChangeSet CommitDynamicContent(ChangeSet tobestored)
    {
        tobestored = tobestored.Freeze();

        if (tobestored.HasPendingWrites(false))
        {
            if (this.IO is INamespaceWithContainerSupport dorleria)
            {
                tobestored = dorleria.CommitPendingWrites(tobestored);
            }
            else throw new NotSupportedException("E2465-01: SYNC namespace [" + this.IO + "] does not support container, dynamic locator was not applicable.");

            // Committing must clear every pending write; any write left afterwards raises an
            // error.
            if (tobestored.HasPendingWrites(true))
                throw new InvalidOperationException("E2465-02: SYNC namespace dynamic locator(s) were not commited.");
        }

        return tobestored;
    }

    #endregion

    #region Helpers

    private IEnumerable<ChangeSet> AggregateChange(ChangeSet cset)
    {
        ValidateInEventProcessing();

        // Example: pushes A and B that allow aggregation, then C that does not, yield one set with
        // the elements of A, B and C under A's ID, change time and author. A timer still set from
        // A or B then finds nothing pending.
        if (cset.AllowAggregate)
        {
            _aggregatecs = CombineAggregate(_aggregatecs, cset);
            TraceChangeSet(cset, $"M2444-07: SYNC change {_aggregatecs.ID.To20String()} aggregated {cset.ID.To20String()}");

            // The timeout is keyed on this synchronizer; when it fires, the flush runs as an event
            // on the loop.
            Scheduler.SetTimeout(this, AggregateFlushInterval, () =>
            {
                QueueEvent(new FlushAggregateEvent());
            });
        }
        else
        {
            _aggregatecs = CombineAggregate(_aggregatecs, cset);
            var v = _aggregatecs;
            _aggregatecs = null;
            yield return v;
        }
    }

    private ChangeSet CombineAggregate(ChangeSet? aggregate, ChangeSet cset)
    {
        if (aggregate == null)
        {
            // The aggregate takes its ID, change time and author from the first set merged; later
            // sets only add their elements.
            aggregate = ChangeSetFactory.CreateChangeSet().WithID(cset.ID).WithChangeTime(cset.ChangeTime).WithAuthor(cset.Author);
        }

        foreach (var e in cset.Elements)
            aggregate.AddElement(e);

        return aggregate;
    }

    #endregion

    #region Push — feeds the synchronizer state machine.
    public override void Push(ChangeSet cset)
    {
        if (cset.Source != Store) // suppress echo's of change this synchronizer permitted storing.
        {
            this.QueueEvent(new PushEvent(cset));
        }
    }
    #endregion
}
