using System.Collections.Generic;
using System.Linq;
using DORLERIA.Interfaces;

namespace DORLERIA.Namespaces;
//======================================
// Walks a path down from a node as far as its names exist.
//======================================
internal class NamespaceNodeDescendantSearch {
private readonly INamespaceNode _container;

public NamespaceNodeDescendantSearch(INamespaceNode container) {
	_container = container; }

/// <summary>
/// Returns the deepest node found along the path; remaining holds the names below it that were not found.
/// </summary>
public INamespaceNode TryGetDescendant(IEnumerable<string> path, out string[] remaining) {
	var names = path.ToArray();
	var latest = _container;
	var i = 0;
	for(; i < names.Length; ++i) {
		var query = new ReadOptions(latest.Path.Concat(new[] { names[i] })) { MaximumDepth = 0, IncludeSelf = true };
		var change = latest.N.Read(query)?.Elements.FirstOrDefault();
		if(change == null)
			break;
		latest = new NamespaceNode(latest, change); }
	remaining = names.Skip(i).ToArray();
	return latest; }}
