namespace DORLERIA.Namespaces;

/// <summary>
/// Denotes a namespace object that carries a label.
/// </summary>
public interface INamespaceWithLabel
{
    /// <summary>
    /// Label exposed by labeled namespace objects.
    /// </summary>
    string Label { get; }
}
