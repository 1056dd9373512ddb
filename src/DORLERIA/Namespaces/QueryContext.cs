/*
 * Holds a read query with a current namespace that starts at the root; Parent and NameInParent
 * start unset and are settable.
 */
using Common;
using DORLERIA.Interfaces;

namespace DORLERIA.Namespaces;
//=====================================================
// 
//=====================================================
internal class QueryContext {
public ReadOptions Query {get; private set;}
public Namespace Current {get; set;}
public Namespace Parent {get; set;}
public string NameInParent {get; set;}

public QueryContext(Namespace root, ReadOptions q) {
	Query = q; Current = root; }}
