/*
 * Given the delegation details, returns the identity that the authentication context then reports
 * as its remote principal.
 */
namespace Security.Interfaces
{

    public interface IDelegationCallback
    {
        ISecurityPrincipal GetOriginalIdentity(DelegationValidationParameters parameters);
    }
}
