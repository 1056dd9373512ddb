/*
 * Parses an open request that takes a translated cryptogram identifier and, after AS, a translated
 * recipient identifier rather than an IdentitySpecifier.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            identifier-with-suffix . Cryptogram = Translate($) .
        |
            AS 
            identifier-with-suffix . Recipient = Translate($) . 
        }
    ")]
    public class EncryptionOpenCommand : SecurityCommand, ICommandWithResult
    {
        public object Recipient, Cryptogram;
    }
