namespace DORLERIA.Namespaces;

/// <summary>
/// A selector is a callback the namespace invokes to select stream
/// repository. It is designed for partitioning reads and writes to
/// multiple namespaces.
/// </summary>
public interface INamespaceRepositorySelector
{
    /// <summary>
    /// Chooses the stream repository for the given path segments, which lets reads and writes be
    /// split across repositories.
    /// </summary>
    IStreamRepository SelectRepository(string[] path);
}
