/*
 * Message protection that also accepts an explicit initialization vector.
 */
namespace Security.Interfaces
{
    public interface ISecurityProtocolInitialization: ISecurityProtocolProtection
    {
        void SetIV( byte[] iv );
    }
}
