/*
 * Security properties plus a key length and a key setter accepting any object.
 */
namespace Security.Interfaces
{
    public interface ISecuritySetup : ISecurityProperties
    {
        int KeyLength { get; }

        void SetKey(object key);
    }
}
