/*
 * Grammar for the OAuth handshake handler, whose optional AS clause binds the parsed identity to
 * ServiceIdentity.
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
            AS IdentitySpecifier . ServiceIdentity = $ .
        }
    ")]
    public class OAuthHandshakeHandlerFactory : QUASADEX.Commands.Server.HttpHandlerFactory
    {
        public Object ServiceIdentity;
    }
}
