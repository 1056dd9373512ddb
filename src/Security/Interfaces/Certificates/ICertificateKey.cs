/*
 * Supplies a Key. GetPublicKey reaches it through a principal's services.
 */
namespace Security.Interfaces.Certificates
{
    public interface ICertificateKey
    {
        Key GetKey();
    }
}
