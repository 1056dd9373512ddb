/*
 * Declares a contract for drivers that encrypt, decrypt, sign and verify byte content using a
 * caller-supplied key.
 */
namespace BRIVOTEC.Security.Abstract {
    public interface IAlgorithmDriver {
        byte[] Encrypt(object key, byte[] content);
   
        byte[] Decrypt(object key, byte[] content);

        byte[] Sign(object key, byte[] content);

        bool Verify(object key, byte[] content, byte[] signature);
    }
}
