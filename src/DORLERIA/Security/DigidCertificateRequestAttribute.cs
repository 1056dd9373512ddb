using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Serialization.BER;

namespace DORLERIA.Security
{
    public class DigidCertificateRequestAttribute : X509Extension
    {
        /// <summary>
        /// The repositories for credential validation.
        /// </summary>
        public const string RequestedRepositoriesExtensionOID = "1.3.6.1.3.64584.4994.2";

        /// <summary>
        /// The required services to be performed with the resulting certificate.
        /// </summary>
        public const string RequestedServicesExtensionOID = "1.3.6.1.3.64584.4994.3";

        /// <summary>
        /// Marked non-critical, so a relying party that does not recognise the OID may ignore it.
        /// </summary>
        DigidCertificateRequestAttribute(string oid, params string[] servicenames) : base(oid, EncodeBody(servicenames), false)
        {
        }

        /// <summary>
        /// Creates the attribute for a certificate request.
        /// </summary>
        public static X509Extension CreateServiceNames(params string[] names)
        {
            return new DigidCertificateRequestAttribute(RequestedServicesExtensionOID, names);
        }

        /// <summary>
        /// Creates the attribute for a certificate request.
        /// </summary>
        public static X509Extension CreateRepositoryLocations(params string[] uris)
        {
            return new DigidCertificateRequestAttribute(RequestedRepositoriesExtensionOID, uris);
        }

        /// <summary>
        /// Encodes the names as a BER SEQUENCE of UTF8String; the order is kept, and an empty array
        /// gives an empty sequence.
        /// </summary>
        static byte[] EncodeBody(string[] servicenames)
        {
            var seq = BERNode.CreateSequence(servicenames.Select(s => BERNode.CreateUTF8String(s)).ToArray());
            return seq.GetOuterBytes();
        }
    }
}
