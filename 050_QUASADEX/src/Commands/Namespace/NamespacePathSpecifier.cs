namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Specifies a path in a namespace, below an optional root.
    /// </summary>
    public class NamespacePathSpecifier
    {
    }
}
