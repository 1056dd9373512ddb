/*
 * Binds a dotted domain string to an adapter given by a catalog specifier; it implements
 * ICommandWithStorageResult.
 */
using Common;
using QUASADEX;

using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Cube
{
    [SyntaxSpecification(@"
        dotted-string . Domain = $ .
        TO CatalogSpecifier . Adapter = $ .
    ")]
    public class CubeDomainBindCommand : CubeCommand, ICommandWithStorageResult
    {
        public string Domain;

        public object Adapter;
    }
}
