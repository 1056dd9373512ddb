/*
 * Holds the key details that PrivateKeyUtility.GetKeyInfo fills in.
 */
namespace DORLERIA.Security.Data
{
    public class SecurityKeyProviderInfo
    {
        public string Implementation;

        public int KeySize;

        public string KeyExchange;

        public bool HasPrivateKey;
    }

}
