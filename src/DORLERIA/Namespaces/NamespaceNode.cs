using System.Linq;
using DORLERIA.Changes;

namespace DORLERIA.Namespaces;
//======================================
// A node of a namespace, read through its IO: the root of the IO, or a change read below a node.
//======================================
internal class NamespaceNode : INamespaceNode {
public bool IsNull => false;
public INamespaceIO N {get;}
public ChangeRadical R {get;}
public string[] Path {get;}

public NamespaceNode(INamespaceIO n) {
	N = n;
	R = new ChangeRadical(Template.Root);
	Path = new string[0]; }

public NamespaceNode(INamespaceNode parent, Change change) {
	N = parent.N;
	R = change.R;
	Path = parent.Path.Concat(new[] { change.Name }).ToArray(); }}
