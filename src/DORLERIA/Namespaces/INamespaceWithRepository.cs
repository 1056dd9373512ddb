/*
 * Exposes the repository a namespace works with, typed only as object.
 */
namespace DORLERIA.Namespaces;

public interface INamespaceWithRepository
{
    object Repository { get; }
}
