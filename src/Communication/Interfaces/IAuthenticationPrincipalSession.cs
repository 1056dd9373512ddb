/*
 * Exposes the security principal that a session carries as its identity.
 */
namespace Communication.Interfaces
{
    public interface IAuthenticationPrincipalSession
    {
        Security.ISecurityPrincipal Identity { get; }
    }
}
