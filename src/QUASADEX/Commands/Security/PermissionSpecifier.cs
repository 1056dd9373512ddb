/*
 * Parses exactly one permission argument: a translated identifier, an access control specifier, or
 * a handle after HANDLE.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        (
        identifier-with-suffix . Argument = Translate($) .
        |
        AccessControlSpecifier . Argument = $ .
        |
        HANDLE HandleSpecifier . Argument = $. 
        )
    ")]
    public class PermissionSpecifier
    {
        public object Argument;
    }
