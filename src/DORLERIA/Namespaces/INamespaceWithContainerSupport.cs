/*
 * Declares committing pending writes for a change set, which returns a change set, and flushing
 * them with an optional wait.
 */
using DORLERIA.Changes;

namespace DORLERIA.Namespaces;

public interface INamespaceWithContainerSupport
{
    ChangeSet CommitPendingWrites(ChangeSet cset);

    void FlushPendingWrites(bool wait = false);
}
