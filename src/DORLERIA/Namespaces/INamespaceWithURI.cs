namespace DORLERIA.Namespaces;

/// <summary>
/// Denotes that the type represents a universal resource and provides
/// a way to reference it.
/// </summary>
public interface INamespaceWithURI
{
    /// <summary>
    /// Reference to the universal resource this type represents.
    /// </summary>
    string URI { get; }
}
