using DORLERIA.Changes;
using DORLERIA.FileSystems;
using DORLERIA.Namespaces;

namespace DORLERIA.Namespaces;

/// <summary>
/// Denotes an dorleria object.
/// </summary>
public interface INamespaceNode
{
    /// <summary>
    /// When true, the instance is a marker (or onto-) null object and
    /// does not support read and write.
    /// </summary>
    bool IsNull { get; }

    /// <summary>
    /// The data management subsystem.
    /// </summary>
    INamespaceIO N { get; }

    /// <summary>
    /// Effectual change for this instance.
    /// </summary>
    ChangeRadical R { get; }

    /// <summary>
    /// Current archive (may not be accurate).
    /// </summary>
    string[] Path { get; }
}
