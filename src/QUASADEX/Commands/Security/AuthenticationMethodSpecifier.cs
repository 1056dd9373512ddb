using QUASADEX.Commands;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Abstract specifier of an authentication method class
    /// </summary>
    public abstract class AuthenticationMethodSpecifier : Specifier
    {
    }


    /// <summary>
    /// Identifies anonymous authentication method
    /// </summary>
    [SyntaxSpecification]
    public class AnonymousAuthenticationMethodSpecifier : AuthenticationMethodSpecifier
    {
    }

    /// <summary>
    /// Identifies basic authentication method
    /// </summary>
    [SyntaxSpecification]
    public class BasicAuthenticationMethodSpecifier : AuthenticationMethodSpecifier
    {
    }
    
    /// <summary>
    /// Identifies hosting 2109 authentication
    /// </summary>
    public sealed class Hosting2109AuthenticationMethodSpecifier : AuthenticationMethodSpecifier
    {
    }
}
