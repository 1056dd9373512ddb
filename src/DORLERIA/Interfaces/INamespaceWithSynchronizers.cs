/*
 * Exposes a namespace's synchronizer collections, and a lookup of one collection by name path that
 * can create a missing collection.
 */
namespace DORLERIA.Interfaces
{
    using System.Collections.Generic;

    public interface INamespaceWithSynchronizers
    {
        IEnumerable<ISynchronizerCollection> Synchronizers { get; }
        ISynchronizerCollection GetSynchronizerCollection(IEnumerable<System.String> path = null, System.Boolean createif = true);
    }
}
