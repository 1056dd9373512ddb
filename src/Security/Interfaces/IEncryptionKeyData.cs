/*
 * Supplies the raw symmetric key bytes held by an implementing object.
 */
namespace Security.Interfaces
{
    public interface IEncryptionKeyData
    {
        byte[] GetSymmetricKey();
    }
}
