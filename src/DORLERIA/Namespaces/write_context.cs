/*
 * Tree of write contexts, one per change being written, under a WriteContextRoot that holds the
 * input and output change sets. Each child converts its input stream content to
 * DirectedStreamContent owned by the root's owner, and starts its output as a clone of the change.
 * UpdateOutput replaces the output, records a notification and marks ancestors modified. Dispose
 * moves a child's notifications to the root and adds its output change to the parent's output.
 * Scheduled stream transfers are collected at the root.
 */
using System;
using Common;
using System.Diagnostics;
using System.Collections.Generic;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Content.Streams;
using DORLERIA.Streams;
using DORLERIA.Diagnostics;
using DORLERIA.Namespaces;
using DORLERIA.Extensions;
using CL = Common.Log;


namespace DORLERIA.Namespaces;

//======================================
internal class WriteContext : IWriteContext, IDisposable {
//======================================
public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

/// <summary>
/// Resolves through Root, so every context uses the owner given to the WriteContextRoot.
/// </summary>
public virtual IDirectedStreamOwner Owner => Root.Owner;
public WriteContext Parent {get;}
public WriteContext Root {get;}
public IEnumerable<Notification> Notifications => _notifications;

/// <summary>
/// The root has no input change, so Name is read only for children; GetPath never asks the root.
/// </summary>
public string Name => InputChange.Name;
public IEnumerable<string> Path => GetPath();
public WriteOptions Options {get;}

public virtual IChangeContainer Input => _inputchange;
public virtual IChangeContainer InputContainer => Parent.Input;
public virtual ChangeSet InputChangeSet => Root.InputChangeSet;
public Change InputChange => _inputchange;
private readonly Change _inputchange;

public virtual IChangeContainer Output => OutputChange;
public virtual ChangeSet OutputChangeSet => Root.OutputChangeSet;
public virtual IChangeContainer OutputContainer => Parent.Output;
public Change OutputChange {get; private set;}
public ChangeDisposition OutputDisposition => OutputChange.Disposition;

[Conditional("VERBOSE")] private void Trace(string format, params object[] args) { 
	CL.Debug(new string(' ', 2*NestingDepth) + format, args); }
/// <summary>
/// The root is 0 and each child one more than its parent; the VERBOSE trace indents by twice this.
/// </summary>
public int NestingDepth {get{ return Parent==null ? 0 : Parent.NestingDepth + 1; }}
public string PathString { get { return Path.CombineNames(); } }

public override string ToString() { return "AONWC(" + PathString + ")"; }

public ITransferContext TransferContext { get {
	return Options.TransferContext as ITransferContext; }}
//-----------------------------
protected WriteContext(WriteOptions options) {
	Options = options ?? new WriteOptions();
	_notifications = new List<Notification>();
	Root = this; }

/// <summary>
/// Root is set before TranslateContent, which needs Owner and InputChangeSet from it; the output is
/// cloned from the change as passed in.
/// </summary>
public WriteContext(WriteContext parent, Change c) {
	Parent = parent ?? throw new ArgumentNullException();
	Options = parent.Options;
	Root = Parent.Root;
	_inputchange = TranslateContent(c);
	OutputChange = c.Clone(); }

/// <summary>
/// With no output, Dispose adds nothing to the parent and notifications skip this context.
/// </summary>
public void DiscardOutput() { 
	OutputChange = null; }

/// <summary>
/// Requires an output change, whose name is reused; a disposition of modified or higher raises
/// ancestors to modified.
/// </summary>
public void UpdateOutput(ChangeRadical r, ChangeDisposition d) {
	OutputChange = new Change(OutputChange.Name, r).WithDisposition(d);
	EnqueueChange(new Notification(this,OutputChange.R));
	if(d>=ChangeDisposition.modified) Parent?.NotifyChildModified(); }

/// <summary>
/// Distance 0 is this context and 1 its parent; a distance above NestingDepth reaches a null
/// Parent.
/// </summary>
public WriteContext GetAncestor(int distance) {
	return distance==0 ? this : Parent.GetAncestor(distance-1); }

/// <summary>
/// A child hands its notifications to the root; the root's own list is cleared without being passed
/// on, so root notifications must be read before the root is disposed.
/// </summary>
protected virtual void Dispose(bool disposing) {
	if(_notifications != null) {
		if(Parent != null)
			foreach(var n in _notifications)
				Root.EnqueueChange(n);
		_notifications.Clear();
	}
	if(Parent!=null && OutputContainer!=null && OutputChange != null)
		OutputContainer.AddElement(OutputChange); 
	OnDisposed(); }

/// <summary>
/// The transfer's source is the input change set's repository and its path is this context's path;
/// the call reaches the root's transfer list.
/// </summary>
public void ScheduleTransfer(IDirectedStreamContent sc) {
	var xfrtrans = new StreamContentTransfer(TransferContext,sc,InputChangeSet.Repository,Path);
	ScheduleTransfer(xfrtrans); }

protected virtual void OnDisposed() {}

protected virtual void ScheduleTransfer(StreamContentTransfer transfer) {
	Root.ScheduleTransfer(transfer); }

/// <summary>
/// Climbs only while the output exists and is below modified, e.g. an unchanged parent becomes
/// modified and the climb stops at an already modified grandparent.
/// </summary>
private void NotifyChildModified() {
	if(OutputChange != null && OutputChange.Disposition<ChangeDisposition.modified){
		OutputChange.WithDisposition(ChangeDisposition.modified);
		Parent?.NotifyChildModified(); }}

/// <summary>
/// Only stream content is translated; other changes pass through unchanged.
/// </summary>
private Change TranslateContent(Change c) { 
	if(c.Content is IStreamContent sc)
		c = c.WithContent(TranslateStreamContent(sc));
	return c; }

/// <summary>
/// Content without a selected repository gets the input change set's repository; a
/// DirectedStreamContent already owned by Owner is reused, and anything else is wrapped.
/// </summary>
private DirectedStreamContent TranslateStreamContent(IStreamContent content) {
	if(content.SelectedRepository == null) 
		content.SetSelectedRepository(InputChangeSet.Repository);
	DirectedStreamContent result;
	if(content is DirectedStreamContent x) {
		result = x;
		if(!result.IsOwner(Owner))
			result = new DirectedStreamContent(Owner,result);
	} else 
		result = new DirectedStreamContent(Owner,content);
	return result; }

/// <summary>
/// Yields the names from the root downward, e.g. root, a, b gives "a", "b"; the root itself yields
/// nothing.
/// </summary>
private IEnumerable<string> GetPath() {
	if(Parent!=null) {
		foreach(var n in Parent.Path) 
			yield return n;
		yield return Name;
	}}

private List<Notification> _notifications;
/// <summary>
/// Child contexts create their list on first use; only the root constructor makes one up front.
/// </summary>
private void EnqueueChange(Notification notify) {
	if(_notifications==null)
		_notifications = new List<Notification>();
	_notifications.Add(notify); }}
//======================================
internal class WriteContextRoot : WriteContext, IWriteContextRoot {
//======================================
public override IDirectedStreamOwner Owner {get;}     // the node that owns the root
public IEnumerable<StreamContentTransfer> Transfers => _transfers;

/// <summary>
/// At the root, input and output are the change sets themselves, and the input and container
/// accessors both return the same set.
/// </summary>
public override ChangeSet InputChangeSet => _input;
public override ChangeSet OutputChangeSet => _output;
public override IChangeContainer Input => _input;
public override IChangeContainer InputContainer => _input;
public override IChangeContainer Output => _output;
public override IChangeContainer OutputContainer => _output;

private readonly List<StreamContentTransfer> _transfers;
private readonly ChangeSet _input;
private ChangeSet _output;

/// <summary>
/// Owner and the change set must not be null; the output starts as the input's CloneHeader.
/// </summary>
public WriteContextRoot(IDirectedStreamOwner owner, ChangeSet cset, WriteOptions options) : base(options) {
	Owner = owner ?? throw new ArgumentNullException();
	_transfers = new List<StreamContentTransfer>();
	_input = cset ?? throw new ArgumentNullException();
	_output = cset.CloneHeader();
	AssignChangeTimeIf(); }

/// <summary>
/// Collects transfers here instead of forwarding them as a child context does.
/// </summary>
protected override void ScheduleTransfer(StreamContentTransfer transfer) {_transfers.Add(transfer); }

/// <summary>
/// Keeps an existing change time, and assigns a unique time only when the output header has none.
/// </summary>
private void AssignChangeTimeIf() {
	if(!_output.ChangeTime.HasValue)
		_output = _output.WithChangeTime(UniqueTimeSource.GetUniqueTime()); }}
