/*
 * Groups named synchronizers that share one host and namespace path, and drives them together. The
 * collection moves from initial to started to stopped. It starts members through start events
 * queued on the host, or directly for members added later. It fans pushed change sets out to every
 * member, reports each member to the host as stopping, and tells the host when all members have
 * loaded. SynchronizedNamespace is a namespace that treats no repository as preferred, and the
 * event classes at the end are what the collection and its synchronizers queue on the host, each
 * naming the synchronizer it concerns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Diagnostics.Contracts;

using static DORLERIA.Extensions.ChangeExtensions;
using DORLERIA.Namespaces.Implementation;
using DORLERIA.Changes;
using DORLERIA.Interfaces;

using Common;

namespace DORLERIA.Namespaces;

public class SynchronizedNamespace : Namespace1Z
{
	/// <summary>
	/// The interchange context of a locally virtual synchronized namespace.
	/// </summary>
	public IInterchangeContext IC { get; private set; }

	public SynchronizedNamespace() { }

	/// <summary>
	/// Returns false for every repository passed in, including null.
	/// </summary>
	protected override bool IsPreferredRepository(object? repository) => false;
}

internal class SynchronizerCollection : ISynchronizerCollection
{
    /// <summary>
    /// Start leaves only the initial state, while Stop reaches stopped from either earlier state;
    /// after that, Add throws for any new name.
    /// </summary>
    private enum SCState { initial, started, stopped };
    private readonly Dictionary<string, ISynchronizer> _dict;
    private SCState _state;
    private bool _loaded;

    public ISynchronizerHost Host { get; }
    public string[] Path { get; }
    public IEnumerable<ISynchronizer> Synchronizers => _dict.Values;

    public SynchronizerCollection(ISynchronizerHost host, IEnumerable<string> path)
    {
        Host = host;
        Path = path.ToArray();
        _dict = new Dictionary<string, ISynchronizer>();
    }

    public override string ToString() => GetType().Name + "(" + Path.ToPath() + ")"; 

    protected void Warning(string message) => Log.Warning("{0}", message);


    public void Add(ISynchronizer sy)
    {
        // A synchronizer whose name is already present is ignored without error, so the first one
        // registered under a name is kept.
        if (!_dict.TryGetValue(sy.Name, out var sypresent))
        {
            switch (_state)
            {
                case SCState.initial:
                case SCState.started:
                    _dict.Add(sy.Name, sy);
                    // Members added after Start are started directly here, because Start only
                    // queued start events for the members present at that time.
                    if (_state == SCState.started) sy.Start();
                    break;
                case SCState.stopped:
                default:
                    throw new InvalidOperationException("E2466-10: SYNC cannot add synchronizer in state [" + _state.ToString() + "].");
            }
        }
    }

    public void Start()
    {
        var q = new Queue<SynchronizerEvent>();

        // Only the first Start from the initial state queues anything; a repeated call, or one
        // after Stop, dispatches an empty queue.
        if (_state == SCState.initial)
        {
            foreach (var s in _dict.Values)
                q.Enqueue(new SynchronizerStartEvent(s));

            SetState(SCState.started);
        }

        while (q.Any())
            Host.QueueEvent(q.Dequeue());
    }

    public void Stop()
    {
        this.SetState(SCState.stopped);
    }

    /// <summary>
    /// This is true for an empty collection, since no member fails the test.
    /// </summary>
    private bool IsLoaded() => !_dict.Values.Any(e => !e.IsLoaded);

    public void Validate()
    {
        var newv = IsLoaded();
        // The host gets a CollectionLoadedEvent only when the loaded flag turns from false to
        // true, for example on the first Validate of an empty collection. A later drop back to
        // false is recorded silently, so a later full load is reported again.
        if (newv != _loaded)
        {
            _loaded = newv;
            if (_loaded == true)
            {
                Host.QueueEvent(new CollectionLoadedEvent(this));
            }
        }
    }

    public void Push(ChangeSet cset)
    {
        foreach (var s in _dict.Values)
            s.Push(cset);
    }

    private void SetState(SCState snew)
    {
        if (_state == snew)
            return;

        this._state = snew;

        switch (_state)
        {
            case SCState.stopped:
                foreach (var sy in _dict.Values)
                    Host.ReportSynchronizerStopping(sy);
                break;
            default:
                break;
        }
    }
}

public abstract class SynchronizerEvent    : SynchronizerHostEvent { public readonly ISynchronizer SY; public SynchronizerEvent(ISynchronizer sy) => SY = sy; public override string ToString() => base.ToString() + "(" + SY?.ToString() + ")"; }
internal class SynchronizerStartEvent      : SynchronizerEvent { public SynchronizerStartEvent(ISynchronizer sy) : base(sy) { } }
internal class SynchronizerStopEvent       : SynchronizerEvent { public SynchronizerStopEvent(ISynchronizer sy) : base(sy) { } }
internal class SynchronizerLoadedEvent     : SynchronizerEvent { public SynchronizerLoadedEvent(ISynchronizer sy) : base(sy) { } }
internal class SynchronizerTerminatedEvent : SynchronizerEvent { public SynchronizerTerminatedEvent(ISynchronizer sy) : base(sy) { } }

public abstract class SynchronizerHostEvent
{
    public override string ToString() => GetType().Name;
}
