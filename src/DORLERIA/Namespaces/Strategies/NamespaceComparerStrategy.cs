using DORLERIA.Changes;

namespace DORLERIA.Namespaces.Strategies {
//=====================================================
// Decides what a copy, update or forced write does with an item that both sides hold.
//=====================================================
public abstract class NamespaceComparerStrategy {
/// <summary>
/// True when a directory is merged with the one it meets instead of replacing it whole.
/// </summary>
public abstract bool MergeDirectories {get;}

/// <summary>
/// When set, change times are not compared exactly and content digests decide instead.
/// </summary>
public bool UseNonExactTimes {get; set;}

/// <summary>
/// The action for source radical ra meeting target radical rb.
/// </summary>
public abstract NamespaceComparerActionCode ResolveConflict(ChangeRadical ra, ChangeRadical rb);

/// <summary>
/// By default an action is taken as determined.
/// </summary>
public virtual NamespaceComparerActionCode ConvertAction(NamespaceComparerActionCode action, INamespaceNode a, INamespaceNode b) {
	return action; }}}
