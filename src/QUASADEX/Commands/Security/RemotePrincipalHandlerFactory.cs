/*
 * HTTP handler factory that parses AS and ON assets, both translated, into Identity and Collection
 * in either order.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            AS asset . Identity = Translate($) .
        |
            ON asset . Collection = Translate($) .
        }
    ")]
    public class RemotePrincipalHandlerFactory : QUASADEX.Commands.Server.HttpHandlerFactory
    {
        public object Identity, Collection;
    }
