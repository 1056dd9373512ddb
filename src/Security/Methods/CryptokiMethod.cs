/*
 * Stateless credential method, registered for BER serialization under its own identifier.
 */
using Security.Serialization;

namespace Security.Methods
{
    [BERProtocolSerialization(SecuritySerializationIdentifier.CryptokiMethod)]
    class CryptokiMethod: CredentialMethod
    {
        public CryptokiMethod()
        {
        }
    }
}
