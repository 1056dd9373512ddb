/*
 * Resolves a package reference, optionally as a given identity, on a given catalog and with
 * REFRESH.
 */
using Common;
using System.Xml.Serialization;

using QUASADEX;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Language;
using QUASADEX.Commands.Deployment;

namespace QUASADEX.Commands.Deployment
{

    [SyntaxSpecification(
    @"
        PackageReference . Argument = $ .
        {
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            REFRESH . Refresh = MakeLong(1) .
        }
    ")]
    public class PackageResolveCommand : PackageCommand
        , QUASADEX.Interfaces.ICommandWithPackageResult
        , ICommandWithResult
        , ICommandBase
        , QUASADEX.Interfaces.ICommandWithNamespaceResult
    {
        public object Catalog;
        public object Argument;
        public object Actor;
        /// <summary>
        /// Null unless REFRESH stores MakeLong(1); Catalog is a field of the command, separate from
        /// the Catalog inside Argument.
        /// </summary>
        public object Refresh;
    }
}
