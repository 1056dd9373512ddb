/*
 * Handler factory for cubes that parses an optional catalog and identity. The identity goes into
 * the inherited Credential field.
 */
using QUASADEX;
using QUASADEX.Attributes;
using Common;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Server
{
    [SerializationSyntax(SyntaxIdentifier.CubeHandlerFactoryTag)]
    [SyntaxSpecification(@"
        {
            ON CatalogSpecifier . Catalog = $ .
        |
            AS IdentitySpecifier . Credential = $ .
        }
    ")]
    public class CubeHandlerFactory : AuthenticatedHandlerFactory
    {
        /// <summary>
        /// Slot 16 keeps this field apart from the base class's slot 1.
        /// </summary>
        [SerializationSyntax(16)]
        public object Catalog;
    }
}
