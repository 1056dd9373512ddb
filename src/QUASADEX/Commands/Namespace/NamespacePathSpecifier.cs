using QUASADEX.Attributes;

namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Specifies a path in a namespace: Root is the handle or URI the path starts at, Path a
    /// string, a string array or an asset identifier.
    /// </summary>
    public class NamespacePathSpecifier
    {
        [SerializationSyntax(1)]
        public object Root;

        [SerializationSyntax(2)]
        public object Path;

        public NamespacePathSpecifier()
        {
        }

        public NamespacePathSpecifier(object root, object path)
        {
            Root = root;
            Path = path;
        }
    }
}
