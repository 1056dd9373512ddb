using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation of acquiring an existing IPrincipal for the given credentials.
    /// </summary>
    [SyntaxSpecification]
    public class AuthenticationManagerAcquireCommand : SecurityCommand
    {
    }
}
