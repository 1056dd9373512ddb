/*
 * Grammar for creating a preference repository, whose location is given by exactly one of a
 * database, catalog or namespace path specifier.
 */
using System;

namespace Communication.Server.DIGID.Commands
{
    using QUASADEX;
    using QUASADEX.Commands;
    using Common;

    [SyntaxSpecification(@"
        (
            DatabaseSpecifier . Location = $ .
        |
            CatalogSpecifier . Location = $ .
        |
            NamespacePathSpecifier . Location = $ .
        )
    ")]
    public class PreferenceRepositoryCreateCommand : ICommandWithResult
    {
        public Object Location;
    }
}
