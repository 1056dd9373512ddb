/*
 * Handler factory with one IconResource, taken either from a FILE path or from inline content. The
 * last clause parsed wins.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Server
{
    [SyntaxSpecification(@"
        {
            FILE NamespacePathSpecifier . IconResource = $ .
        |
            ContentSpecifier . IconResource = $ .
        }
    ")]
    public class FavoriteIconHandlerFactory : HttpHandlerFactory
    {
        public object IconResource;
    }
}
