using QUASADEX.Commands.Security;

namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Installs an anchor on a storage provider; with PERMISSIONS the anchor keys are distributed
    /// to the readers and writers, which needs an owner to act as.
    /// </summary>
    [Common.SyntaxSpecificationAttribute(@"
        Anchor . Anchor = $ .
        {
            AS IdentitySpecifier . Owner = $ .
        |
            ON CatalogSpecifier . Provider = $ .
        |
            PERMISSIONS AccessControlSpecifier . Permissions = $ .
        }
    ")]
    public class NamespaceAnchorInstallCommand : NamespaceCommand, ICommandWithResult
    {
        public object Anchor;

        public object Owner;

        public object Provider;

        public AccessControlSpecifier Permissions;
    }
}
