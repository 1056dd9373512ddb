using System;
using System.Collections.Generic;
using DORLERIA.Changes;
using DORLERIA.Interfaces;

namespace DORLERIA.Namespaces;
//======================================
// A node of a namespace tree: the radical of the change it stands for and its children by name.
// The root of a namespace (Namespace00Abstract) is a node itself.
//======================================
public class Namespace {
private SortedDictionary<string, Namespace> _children;

public Namespace Parent {get; private set;}
public string Name {get; private set;}
public ChangeRadical R {get; internal set;}
public IEnumerable<Namespace> Children => (IEnumerable<Namespace>)_children?.Values ?? new Namespace[0];

/// <summary>
/// A deleted node stays as a tombstone, read only with IncludeDeleted.
/// </summary>
public bool IsDeleted => R?.Kind == Template.delete;

protected Namespace() {}

private Namespace(Namespace parent, string name, ChangeRadical r) {
	Parent = parent;
	Name = name;
	R = r; }

internal Namespace GetChild(string name) {
	Namespace child = null;
	_children?.TryGetValue(name, out child);
	return child; }

/// <summary>
/// A new radical of another kind drops the children the node had.
/// </summary>
internal Namespace SetChild(string name, ChangeRadical r) {
	var child = GetChild(name);
	if(child == null) {
		_children = _children ?? new SortedDictionary<string, Namespace>(StringComparer.Ordinal);
		_children.Add(name, child = new Namespace(this, name, r)); }
	else {
		if(child.R?.Kind != r.Kind)
			child._children = null;
		child.R = r; }
	return child; }

/// <summary>
/// Walks the query path from depth on; null when a name along it is missing or deleted.
/// </summary>
internal Namespace GetDescendantNamespace(QueryContext q, int depth) {
	var path = q.Query.Path;
	if(depth >= path.Length)
		return this;
	var child = GetChild(path[depth]);
	if(child == null || (child.IsDeleted && !q.Query.IncludeDeleted))
		return null;
	q.Parent = this;
	q.NameInParent = path[depth];
	q.Current = child;
	return child.GetDescendantNamespace(q, depth + 1); }

/// <summary>
/// Adds this node as a change to output, with its elements down to the query's maximum depth.
/// A change outside the query's time window is left out unless elements of it are read.
/// </summary>
internal void ReadElement(QueryContext q, Namespace parent, string name, int depth, IChangeContainer output) {
	if(IsDeleted && !q.Query.IncludeDeleted)
		return;
	var c = new Change(name ?? Name, R);
	ReadElements(q, depth + 1, c);
	var t = R.ChangeTime;
	var intime = !(t < q.Query.NotBefore) && !(t > q.Query.NotAfter);
	if(intime || c.Elements.GetEnumerator().MoveNext())
		output.AddElement(c); }

internal void ReadElements(QueryContext q, int depth, IChangeContainer output) {
	if(q.Query.MaximumDepth is int max && depth > max)
		return;
	foreach(var child in Children)
		child.ReadElement(q, this, child.Name, depth, output); }}
