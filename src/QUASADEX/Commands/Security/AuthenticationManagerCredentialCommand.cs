using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation of assigning an existing credential to an existing IPrincipal.
    /// </summary>
    [SyntaxSpecification(@"
        {
            MAP IdentitySpecifier . Principal = $ .
        |
            TO CredentialSpecifier . Credential = $ .
        }
    ")]
    public class AuthenticationManagerCredentialCommand : SecurityCommand
    {
        /// <summary>
        /// Credential to assign
        /// </summary>
        public object Credential;

        /// <summary>
        /// Principal to whom the credential is assigned
        /// </summary>
        public object Principal;
    }
}
