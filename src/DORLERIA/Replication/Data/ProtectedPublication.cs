/*
 * Envelope holding encrypted content plus the key identifier or cryptogram source that opens it.
 */
using DORLERIA.Security.Data;

namespace DORLERIA.Replication.Data
{
    public class ProtectedPublication
    {
        public string KeyIdentifier;
        public byte[] ProtectedContent;
        public CryptogramSource KeySource;
    }
}
