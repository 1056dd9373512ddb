/*
 * Parses a sign request whose content comes from either a content-producing command or a content
 * specifier; AS sets Signer.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            ICommandWithContentResult . Content = $ .
        |
            ContentSpecifier . Content = $ .
        |
            AS IdentitySpecifier . Signer = $ .
        }
    ")]
    public class SignatureSignCommand : SecurityCommand, ICommandWithResult
    {
        public object Content, Signer;
    }
