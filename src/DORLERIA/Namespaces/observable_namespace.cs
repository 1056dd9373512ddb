/*
 * Root namespace that keeps listeners in two path trees: one for exact paths and one for paths
 * with their subtrees. TriggerNotifications queues each recorded change into the matching
 * observers under a lock, then triggers each affected observer once after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Common;
using DORLERIA.Extensions;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Namespaces.Implementation;

using ArrayPath = System.ArraySegment<string>;

namespace DORLERIA.Namespaces;
//======================================
//  
//======================================
public class ObservableNamespace : RootNamespace {
private class ObserverTree : Tree<NamespacePathObserver> { public ObserverTree() : base() {}}
private object _lockobj = new object();
private ObserverTree _observers = new ObserverTree();
private ObserverTree _treeobservers = new ObserverTree();

public ObservableNamespace() : base() {}

/// <summary>
/// Null options register an exact-path listener; a second registration at the same path and tree
/// reuses the observer, adds the handler to it and returns the same handle.
/// </summary>
public object AddNotificationListener(string[] path, NotifyOptions options, NamespaceEventHandler handler) {
lock(_lockobj) {
	options = options ?? new NotifyOptions();
	var t = options.IncludeChildren ? _treeobservers : _observers;
	var observer = t.Get(path);
	if(observer == null) {
		observer = new NamespacePathObserver(path);
		t.Set(path,observer); }
	observer.Handler += handler;
	return observer; }}

/// <summary>
/// A handle found in neither tree leaves the handlers unchanged.
/// </summary>
public void RemoveNotificationListener(object handle, NamespaceEventHandler handler) {
	var observer = (NamespacePathObserver)handle;
	lock(_lockobj) {
		// Both exact-path and subtree observers are looked up here.
		var h = _observers.Get(observer.Path);
		if(h != observer)
			h = _treeobservers.Get(observer.Path);
		if(h == observer) {
			observer.Handler -= handler;
			if(observer.IsEmpty) 
				throw new NotImplementedException();
		} }}

/// <summary>
/// A subtree observer at depth d on a path of n names gets the output change of the ancestor n-d
/// levels up, e.g. on a three-name path d=3 gives the context's own change and d=2 its parent's;
/// ancestors with discarded output are skipped.
/// </summary>
internal override void TriggerNotifications(WriteContext root) {
	var triggerlist = new HashSet<NamespacePathObserver>();
	lock(_lockobj) {
		foreach(var n in root.Notifications) {
			var wc = n.Write;				// the input change context
			var path = wc.Path;
			var pathcount = path.Count();
			Common.Log.Trace("[TriggerNotifications] {0}", path.CombineNames());
			_treeobservers.ForAllAlong(path,(int depth, NamespacePathObserver observer)=>{ 
				var nwc = wc.GetAncestor(pathcount-depth);		// the output change ancestor
				if(nwc.OutputChange != null) {
					if(observer.Queue(nwc.OutputChange))
						triggerlist.Add(observer); }});
			// An exact-path observer gets the change of the path itself.
			var exact = _observers.Get(path);
			if(exact != null && wc.OutputChange != null && exact.Queue(wc.OutputChange))
				triggerlist.Add(exact);
			}}
	// The set holds each observer once, and triggering after the lock lets handlers run without
	// holding the listener registry.
	foreach(var o in triggerlist)
		o.Trigger(); }}
