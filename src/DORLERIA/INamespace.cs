using DORLERIA.Namespaces;

namespace DORLERIA;

/// <summary>
/// A namespace: change sets are written to and read from it, and its stream contents are kept in
/// its repository.
/// </summary>
public interface INamespace : INamespaceIO, INamespaceWithRepository
{
}
