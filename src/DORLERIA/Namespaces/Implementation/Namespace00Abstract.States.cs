/*
 * Declares the state and event types of the namespace engine, along with its trace switches,
 * logging helpers and the abstract and virtual members a concrete namespace supplies. The five
 * states share StateBase. Initial and Loading derive from OpeningState, and Ready, Initial and
 * Loading carry the IAcceptAttributes marker, while Closing and Final do not. Events are either
 * plain NamespaceEvent or NamespaceWaitableEvent types derived from WaitableEvent. Block events
 * refer to an ITransferState, which tracks the outstanding events and errors of one transfer
 * block.
 */
using System;
using System.IO;
using Common;
using DORLERIA.Streams;
using DORLERIA.Interfaces;
using DORLERIA.Content.Streams;
using CL = Common.Log;
using DORLERIA.Changes;

using ChangeCode = DORLERIA.Changes.ChangeDisposition;

using DORLERIA.Content;
using DORLERIA.Diagnostics;

using System.Collections.Generic;
using System.Diagnostics;
using DORLERIA.Extensions;

namespace DORLERIA.Namespaces.Implementation;

//==============================================
// The states and events of the namespace engine.
//====================================================
public abstract partial class Namespace00Abstract : Namespace {
public const int MaximumTransferParallelism = 1;

public abstract long CompletedCount {get;}
public abstract long InsertedCount {get;}
public abstract object Repository {get; set;}

protected abstract IStreamContent WriteContent(Stream stream, IStreamContent original, object destination, ITransferContext tc, IDirectedStreamContent directed);
protected abstract Stream ReadContent(IStreamContent original, object source);
protected abstract void ProcessShutdown(ShutdownEvent e);
protected abstract void ProcessClose(CloseEvent e);

/// <summary>
/// Each Show switch asks ClassTrace on every read, so turning a trace flag on or off takes effect
/// on the next check; a subclass can override any of them, and the ones returning false stay silent
/// unless overridden.
/// </summary>
protected virtual bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(NamespaceEventsTraceFlag));
protected virtual bool ShowState => ClassTrace.IsTraceEnabled(typeof(NamespaceStateTraceFlag));
protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(NamespaceContentIOTraceFlag));
protected virtual bool ShowStreamTransfer => ClassTrace.IsTraceEnabled(typeof(NamespaceStreamTransferTraceFlag));
protected virtual bool ShowChangeSet => ClassTrace.IsTraceEnabled(typeof(NamespaceChangeSetTraceFlag));
protected virtual bool ShowContentWriting => false;
protected virtual bool ShowPolicies => ClassTrace.IsTraceEnabled(typeof(NamespaceRetentionPolicyTraceFlag));
protected virtual bool ShowNotifications => ClassTrace.IsTraceEnabled(typeof(NamespaceNotificationsTraceFlag));
protected virtual bool ShowSynchronization => false;
protected virtual bool ShowAttributes => false;
protected virtual bool ShowStorage => false;
protected virtual bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(NamespaceWarningsTraceFlag));

/// <summary>
/// Logs at Trace severity, and only when the condition is true.
/// </summary>
protected void Trace(bool condition, string message, params object[] data) {
	if(condition) 
		Trace(condition, LogSeverity.Trace, message, data); }

/// <summary>
/// The header left-aligns the namespace's ToString in a 30-character field before the message, e.g.
/// "[X" followed by 29 spaces and "] msg", and the data items are attached before the entry is
/// submitted through Common.Log.
/// </summary>
protected void Trace(bool condition, LogSeverity severity, string message, params object[] data) {
	if(condition) 
		CL.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit(); }

/// <summary>
/// Always logs, whatever ShowWarnings says; the overload below logs only when its condition is
/// true.
/// </summary>
protected void Warning(string message, params object[] data) {
	Trace(true, LogSeverity.Warning, message, data); }

protected void Warning(bool condition, string message, params object[] data) {
	if(condition) 
		Trace(condition, LogSeverity.Warning, message, data); }

/// <summary>
/// Hooks with do-nothing defaults: OnChangeSetInserted returns the set it was given so an override
/// may return another, and OnCanUnload allows unloading unless an override returns false, with a
/// list an override can fill with reasons.
/// </summary>
protected virtual ChangeSet OnChangeSetInserted(ChangeSet cset) => cset;
protected virtual void OnChangeSetCompleted(ChangeSet cset) {}
protected virtual void OnAttributeInsert(NamespaceEventArgs e) {}
protected virtual void OnApplyAttributeInsert(AttributeInsertEvent e) {}
protected virtual void OnAttributeDelete(NamespaceEventArgs e) {}
protected virtual void OnClose() {}
protected virtual bool OnCanUnload(List<string> reasons) => true;
protected virtual void OnFinal() {}

protected Namespace00Abstract() {}
//===================================
protected abstract class StateBase {
/// <summary>
/// Returns the runtime type name, so a logged state reads as e.g. "Ready".
/// </summary>
public override string ToString() { return GetType().Name; }}
//===================================
/// <summary>
/// Marks the states in which attribute inserts are applied at once.
/// </summary>
protected interface IAcceptAttributes {}
/// <summary>
/// Common base of Initial and Loading, so both accept attributes as Ready does; Closing and Final
/// lack the marker.
/// </summary>
protected abstract class OpeningState : StateBase, IAcceptAttributes {}
protected sealed class Initial : OpeningState {}										// right after construction.
protected class Loading : OpeningState {}												// content needs loading
protected class Ready : StateBase, IAcceptAttributes {}							                           // all needs are loaded
protected sealed class Closing : StateBase {}
protected sealed class Final : StateBase {}

//===================================
protected abstract class NamespaceEvent { 
	/// <summary>
	/// Logs an event by its runtime type name.
	/// </summary>
	public override string ToString() => GetType().Name; }
//===================================
protected abstract class NamespaceWaitableEvent : WaitableEvent { 
	public override string ToString() => GetType().Name; }
//===================================
protected abstract class BlockEvent : NamespaceEvent {
public readonly ITransferState Block;
public BlockEvent(ITransferState block) { Block = block; }}
//===================================
protected abstract class OutstandingBlockEvent : BlockEvent {
	public abstract long ContentBytes {get;}
	/// <summary>
	/// Registers itself with its block via AddOutstanding in the base constructor, which runs
	/// before any derived constructor body, so the block sees the event before derived fields are
	/// set.
	/// </summary>
	public OutstandingBlockEvent(ITransferState block) : base(block) { block.AddOutstanding(this); }}
//===================================
protected class BlockStartEvent : NamespaceWaitableEvent {
public readonly IWriteContextRoot Write;
public BlockStartEvent(IWriteContextRoot write) { 
	Write = write; }
/// <summary>
/// The cast to object with ?. turns a null input change set into empty text, giving
/// "BlockStartEvent()"; Write itself must not be null.
/// </summary>
public override string ToString() { return GetType().Name + "(" + ((object)Write.InputChangeSet)?.ToString() + ")"; }}
//===================================
protected class BlockCompleteEvent : NamespaceEvent {
public readonly ITransferState Block;
public BlockCompleteEvent(ITransferState block) { Block = block; }}
//===================================
protected class InquiryTransferStatusEvent : NamespaceWaitableEvent {
/// <summary>
/// Public writable counters that start at zero; nothing in this type fills them.
/// </summary>
public int ActiveBlocks;
public int ActiveItems;
public long ActiveBytes;
public InquiryTransferStatusEvent() : base() {} }
//===================================
protected class AttributeInsertEvent : NamespaceWaitableEvent { 
	public readonly NamespaceEventArgs Args;
	/// <summary>
	/// Reads through Args each time rather than storing its own copy.
	/// </summary>
	public Change Change => Args.Change;
	public AttributeInsertEvent(NamespaceEventArgs args) { Args = args; }}
//===================================
protected class ErrorEvent : NamespaceEvent { 
	public readonly Exception Error;
	public ErrorEvent(Exception error) { Error = error; }}
//===================================
protected class ShutdownEvent : NamespaceEvent { 
	public ShutdownEvent() : base() {} }
//===================================
protected class CloseEvent : NamespaceEvent { 
	public CloseEvent() : base() {} }
//===================================
protected class ValidateUnloadEvent : NamespaceEvent { 
	public ValidateUnloadEvent() : base() {} }
//===================================
protected interface ITransferState {
	bool HasErrors { get; }
	/// <summary>
	/// E is the BlockStartEvent of the block; Count and Bytes give its size, and Errors holds what
	/// AddError collected.
	/// </summary>
	BlockStartEvent E { get; }
	IEnumerable<Exception> Errors { get; }
	int Count {get;}
	long Bytes {get;}
	void AddOutstanding(OutstandingBlockEvent what);
	void AddError(Exception error);
	void Release(OutstandingBlockEvent what); }}
