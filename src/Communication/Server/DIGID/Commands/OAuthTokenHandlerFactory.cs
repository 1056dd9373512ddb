/*
 * Grammar for the OAuth token handler: a PROFILE clause binds the translated profile manager, and
 * REDIRECT SUCCESS or FAILURE clauses bind expressions for the two redirect targets.
 */
namespace Communication.Server.DIGID.Commands
{
    using System;
    using QUASADEX.Commands.Server;
    using QUASADEX.Attributes;
    using QUASADEX;
    using Common;

    [SyntaxSpecification(@"
        {
            PROFILE identifier-with-suffix . ProfileManager = Translate($) .
        |
            REDIRECT
            (
                SUCCESS ExpressionSyntax . RedirectSuccess = $ .
            |
                FAILURE ExpressionSyntax . RedirectFailure = $ .
            )
        }
    ")]
    public class OAuthTokenHandlerFactory : QUASADEX.Commands.Server.HttpHandlerFactory
    {
        public Object ProfileManager;
        public Object RedirectSuccess;
        public Object RedirectFailure;
    }
}
