using Common;
using Security.Methods;
using Security.Methods.Asymmetric;
using Security.X500;
using System;

namespace Security.Interfaces.Certificates
{
    // define the interface required for compatible certificate builders.
    // a certificate builder enumerates the data items used to build a
    // x509 certificate.
    [ObjectFactory] // so the configuration-manager can create instances.
    public interface IX509CertificateBuilder
    {
        // the userprincipal name of the end entity (required).
        String UPN { get; set; }
        // the issuer certificate that issues this entity.
        IX509Certificate AuthorityCertificate { get; set; }
        // the certificate that was built.
        IX509Certificate Certificate { get; }

        // the signature algorithm used to issue the certificate.
        SignatureMethod Algorithm { get; set; }
        // the earliest date at which the certificate is valid.
        DateTime NotBefore { get; set; }
        // the latest date at which the certificate is valid.
        DateTime NotAfter { get; set; }
        // the name of the keycontainer that is associated with the entity.
        String KeyContainerName { get; set; }
        // the serial number of the entity (if required)
        Byte[] SerialNumber { get; set; }

        // generate a certificate based on the arguments.
        IX509Certificate Create();
    }
}
