using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation of registering an authentication method.
    /// </summary>
    [SyntaxSpecification(@"
        AuthenticationMethodDescriptor . Descriptor = $ .
    ")]
    public class AuthenticationMethodRegisterCommand : SecurityCommand
    {
        /// <summary>
        /// Descriptor that is parsed by the command
        /// </summary>
        public AuthenticationMethodDescriptor Descriptor;
    }
}
