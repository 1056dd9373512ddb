/*
 * Parses an import request: INTO names the target password manager by translated identifier, and
 * FILE gives the source path.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            INTO identifier-with-suffix . PasswordManager = Translate($) .
        |
            FILE NamespacePathSpecifier . Source = $ .
        }
    ")]
    public class PasswordManagerImportCommand : SecurityCommand, ICommandWithResult
    {
        public object PasswordManager, Source;
    }
