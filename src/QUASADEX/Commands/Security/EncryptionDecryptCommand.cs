/*
 * Parses a decrypt request: AS sets Recipient. Either a translated identifier or a FILE path sets
 * EncryptedContent, and a later clause overwrites an earlier one.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Recipient = $ . 
        |
            identifier-with-suffix . EncryptedContent = Translate($) .
        |
            FILE NamespacePathSpecifier . EncryptedContent = $ .
        }
    ")]
    public class EncryptionDecryptCommand : SecurityCommand, ICommandWithResult
    {
        public object Recipient, EncryptedContent;
    }
