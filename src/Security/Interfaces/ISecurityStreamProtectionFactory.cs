/*
 * Builds a stream protection from an untyped parameters object.
 */
namespace Security.Interfaces
{
    public interface ISecurityStreamProtectionFactory
    {
        ISecurityStreamProtection GetProtection(object parameters);
    }
}
