/*
 * Null-object node: IsNull is true, N is null, Path is empty, and reading R throws.
 */
using System;
using Common;

namespace DORLERIA.Namespaces;

using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
//======================================
internal class NullNamespaceNode : INamespaceNode {
internal NullNamespaceNode() {}
public bool IsNull { get { return true; } }
public INamespaceIO N { get { return null; } }
public ChangeRadical R {get {throw new NotImplementedException(); }}
public string[] Path { get {return System.Array.Empty<string>(); }}}
