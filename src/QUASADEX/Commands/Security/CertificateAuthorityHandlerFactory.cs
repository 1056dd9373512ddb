/*
 * Holds the asset named in the grammar, translated into Authority, for an HTTP handler factory.
 */
namespace QUASADEX.Commands.Security;

using QUASADEX.Commands.Server;
using Common;

[SyntaxSpecification(@"
        asset . Authority = Translate($) .
    ")]
    public class CertificateAuthorityHandlerFactory : HttpHandlerFactory
    {
        public object Authority;
    }
