/*
 * Holds the three byte-array parts of a key encryption cryptogram: C1, C2 and Q.
 */
namespace Security.Serialization
{
    public class KeyEncryptionCryptogramInformation
    {
        public byte[] C1;
        public byte[] C2;
        public byte[] Q;

    }
}
