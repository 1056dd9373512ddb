/*
 * One transfer of directed stream content to a set of destinations. The constructor pins the
 * source, later pins are recorded in a shared list, and SetResult or SetIneffective unpins
 * everything recorded. Destinations are assigned once with SetDestinations and throw when read
 * before that.
 */
using System;
using Common;
using System.Linq;
using System.Collections.Generic;
using DORLERIA.Interfaces;
using DORLERIA.Extensions;
using DORLERIA.Content.Streams;
using DORLERIA.Content;


using DORLERIA.Streams;

namespace DORLERIA.Namespaces;
//==========================
//  
//==========================
public class StreamContentTransfer {
public readonly IEnumerable<string> Path;
public readonly ITransferContext TC;
public IEnumerable<object> Destinations {
	get => _destinations ?? throw new InvalidOperationException("E2320-08: destinations were not set."); }

public readonly IDirectedStreamContent SourceContent;
public readonly object SourceRepository;
public readonly object Policies;

private object[] _destinations;
private readonly List<IStreamContent> _pinned;

/// <summary>
/// A null source content throws; the source is pinned, and gets the source repository as its
/// selected repository when it has none.
/// </summary>
public StreamContentTransfer(ITransferContext tc, IDirectedStreamContent sc, object source, IEnumerable<string> path) {
	Path = path;
	SourceContent = sc ?? throw new ArgumentNullException();
	SourceRepository = source;
	TC = tc;
	_pinned = new List<IStreamContent>();
	CapturePin(SourceContent,true);
	if(SourceContent.SelectedRepository == null) 
		SourceContent.SetSelectedRepository(SourceRepository); }

public override string ToString() { return "SCT("+SourceContent.OriginalDigest?.To7String()+")"; }

/// <summary>
/// Copies the sequence to an array, so later changes to the caller's sequence are not seen; a
/// second call throws.
/// </summary>
public void SetDestinations(IEnumerable<object> destinations) {
	if(_destinations == null) 
		_destinations = destinations.ToArray();
	else
		throw new InvalidOperationException("E2320-07: destinations were already assigned."); }

/// <summary>
/// With a DirectedStreamContent source the argument is replaced by PinCurrent's result, which is
/// recorded for release without calling Pin again; otherwise the argument returns unchanged and
/// nothing is recorded.
/// </summary>
public IStreamContent GetEffectiveStreamContent(IStreamContent sc) {
	if(SourceContent is DirectedStreamContent dsc) {
		sc = dsc.PinCurrent(this); 
		CapturePin(sc,pin:false); }
	return sc; }

/// <summary>
/// A result without a selected repository only logs a warning; a result other than the source is
/// registered as static content of the source. Pins are released either way.
/// </summary>
public void SetResult(IStreamContent result) {
	result = result ?? throw new ArgumentNullException();
	var srepo = result.SelectedRepository;
	if(srepo == null) 
		Log.Warning("W2464-15: stream content transfer [" + this + "] requires [SelectedRepository].");
	else 
	if(result != SourceContent) 
		SourceContent.RegisterStaticContent(result);
	ReleasePins(); }

public void SetIneffective() {
	ReleasePins(); }

/// <summary>
/// Pins before recording, so every recorded pinned item has already been pinned.
/// </summary>
private void CapturePin(IStreamContent argument, bool pin) {
	if(pin) 
		argument.Pin(this);
	lock(_pinned) 
		_pinned.Add(argument); }

/// <summary>
/// Snapshots and clears under the lock, then unpins outside it; a second call finds an empty list
/// and unpins nothing.
/// </summary>
private void ReleasePins() {
	IStreamContent[] sc;
	lock(_pinned) {
		sc = _pinned.ToArray();
		_pinned.Clear(); }
	foreach(var h in sc) 
		h.UnPin(this); }}
