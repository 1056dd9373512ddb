namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Queries the anchor key distribution on a storage provider, as the owner.
    /// </summary>
    [Common.SyntaxSpecificationAttribute(@"
        Anchor . Anchor = $ .
        {
            AS IdentitySpecifier . Owner = $ .
        |
            ON CatalogSpecifier . Provider = $ .
        }
    ")]
    public class NamespaceAnchorStatusCommand : NamespaceCommand, ICommandWithResult
    {
        public object Anchor;

        public object Owner;

        public object Provider;
    }
}
