/*
 * Byte-array protection: Protect turns plaintext into ciphertext, and UnProtect reverses it.
 */
namespace Security.Interfaces
{
    public interface ISecurityProtocolProtection
    {
        byte[] Protect( byte[] plain );
        byte[] UnProtect( byte[] enciphered );
    }
}
