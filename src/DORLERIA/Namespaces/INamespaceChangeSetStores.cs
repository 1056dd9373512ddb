/*
 * Lets callers register a change-set store with a namespace.
 */
namespace DORLERIA.Namespaces
{
    using Interfaces;

    public interface INamespaceChangeSetStores
    {
        void AddChangeSetStore(IChangeSetStore store);
    }
}
