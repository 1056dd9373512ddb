/*
 * Concrete ECI certificate method that carries no state. It is registered for BER serialization
 * under its own identifier.
 */
using Security.Serialization;

namespace Security.Methods
{
    [BERProtocolSerialization(SecuritySerializationIdentifier.EcicP256Sha256CertificateMethod)]
    public class EcicP256Sha256CertificateMethod : ECICertificateMethod
    {
        public EcicP256Sha256CertificateMethod()
        {

        }

    }
}
