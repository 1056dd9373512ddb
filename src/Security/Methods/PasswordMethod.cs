/*
 * Concrete credential method with its own BER identifier. The password method classes derive from
 * it.
 */
using Security.Serialization;

namespace Security.Methods
{
    [BERProtocolSerialization(SecuritySerializationIdentifier.PasswordMethod)]
    public class PasswordMethod: CredentialMethod
    {
        public PasswordMethod()
        {
        }
    }
}
