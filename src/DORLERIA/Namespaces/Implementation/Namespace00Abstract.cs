using System;
using System.Threading;
using Common;
using DORLERIA.Namespaces;
using DORLERIA.Diagnostics;

namespace DORLERIA.Namespaces.Implementation;

//==============================================
// The event machine of the namespace engine: events are queued and handled one at a time by the
// handlers registered for their type; handlers move the namespace from state to state.
//====================================================
public abstract partial class Namespace00Abstract {
private static int _seed;
private Machine _machine;
private Machine M => LazyInitializer.EnsureInitialized(ref _machine, () => new Machine(this));

/// <summary>
/// Tells the namespaces of this process apart, in their URI and traces.
/// </summary>
public int LocalIndex {get;} = Interlocked.Increment(ref _seed);

protected StateBase State => M.State;

protected void SetState(StateBase snew) {
	Trace(ShowState, "state [" + State + "] -> [" + snew + "]");
	M.SetState(snew); }

/// <summary>
/// A node's own transfer; the root runs its transfers in blocks instead.
/// </summary>
protected abstract void Transfer(StreamContentTransfer transfer);

protected virtual void OnStateChanged(StateBase sold, StateBase snew) {}

protected void AddHandler<T>(Action<T> handler) => M.AddHandler(handler);

/// <summary>
/// Returns the event, so the caller can wait on it.
/// </summary>
protected T QueueEvent<T>(T e) {
	Trace(ShowEvents, "event [" + e + "] queued in state [" + State + "]");
	M.QueueEvent(e);
	return e; }

/// <summary>
/// Throws unless the caller is (or, with false, is not) the thread handling this namespace's events.
/// </summary>
protected void ValidateEventProcessing(bool expected) {
	if(M.IsProcessing != expected)
		throw new InvalidOperationException($"E3584-30: namespace [{this}] must {(expected ? "" : "not ")}be called from its event processing."); }

protected void ReportUnhandledEvent(object e) {
	var message = $"E3584-31: namespace [{this}] event [{e}] not applicable in state [{State}].";
	Warning(ShowWarnings, message);
	(e as WaitableEvent)?.Complete(new InvalidOperationException(message)); }

public override string ToString() => GetType().Name + "(" + LocalIndex + ")";

//===================================
private sealed class Machine : EventStateMachine<object, StateBase> {
private readonly Namespace00Abstract _parent;
public Machine(Namespace00Abstract parent) : base(new Initial()) { _parent = parent; }
public override string ToString() => _parent.ToString();
protected override void OnAfterStateChange(StateBase sold, StateBase snew) => _parent.OnStateChanged(sold, snew); }}
