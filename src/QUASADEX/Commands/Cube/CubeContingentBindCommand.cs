/*
 * Binds a catalog-specified storage; the optional CONTINGENT clause parses an expression into
 * Contingent, which otherwise stays null.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Cube
{
    [SyntaxSpecification(@"
        CatalogSpecifier . Storage = $ .
        [
            CONTINGENT ExpressionSyntax . Contingent = $ .
        ]
    ")]
    public class CubeContingentBindCommand : CubeNetworkCommand
    {
        public object Storage;

        public object Contingent;
    }
}
