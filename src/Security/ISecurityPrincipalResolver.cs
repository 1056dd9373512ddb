/*
 * Contract for looking up a security principal by name.
 */
namespace Security
{
    public interface ISecurityPrincipalResolver
    {
        ISecurityPrincipal GetPrincipal(string name);
    }
}
