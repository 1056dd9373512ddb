using Common;
using Serialization.BER;

namespace Security.X500
{
    /// <summary>
    /// Shared identifiers used by the converters and certificate code; each is parsed once at type
    /// load.
    /// </summary>
    public static class ObjectIdentifiers
    {
        // attribute oids.
        // available at https://msdn.microsoft.com/en-us/library/windows/desktop/bb540816(v=vs.85).aspx
        public static readonly ObjectIdentifier CommonNameAttribute = ObjectIdentifier.Parse("2.5.4.3");
        /// <summary>
        /// Country, organization and unit sit under the same 2.5.4 attribute arc as the common
        /// name.
        /// </summary>
        public static readonly ObjectIdentifier CountryAttribute = ObjectIdentifier.Parse("2.5.4.6");
        public static readonly ObjectIdentifier OrganizationAttribute = ObjectIdentifier.Parse("2.5.4.10");
        public static readonly ObjectIdentifier OrganizationUnitAttribute = ObjectIdentifier.Parse("2.5.4.11");
        /// <summary>
        /// The email attribute sits under the PKCS 9 arc, not the 2.5.4 arc.
        /// </summary>
        public static readonly ObjectIdentifier EmailAttribute = ObjectIdentifier.Parse("1.2.840.113549.1.9.1");

        // certificate extensions. other are in the cert classes.
        // subject key identifier.
        public static readonly ObjectIdentifier SubjectKeyIdentifierExtension = ObjectIdentifier.Parse("2.5.29.14");
        // subject alternative name.
        public static readonly ObjectIdentifier SubjectAlternativeNameExtension = ObjectIdentifier.Parse("2.5.29.17");
        // Key Usage (extension identifier)
        public static readonly ObjectIdentifier KeyUsageExtension = ObjectIdentifier.Parse("2.5.29.15");
        // Basic Constraints
        public static readonly ObjectIdentifier BasicConstraintsExtension = ObjectIdentifier.Parse("2.5.29.19");
        // CRL Distribution Endpoints
        public static readonly ObjectIdentifier CRLDistributionPointsExtension = ObjectIdentifier.Parse("2.5.29.31");
        // AuthorityKeyIdentifier (extension identifier)
        public static readonly ObjectIdentifier AuthorityKeyIdentifierExtension = ObjectIdentifier.Parse("2.5.29.35");
        // Ext Key Usage (extension identifier)
        public static readonly ObjectIdentifier ExtendedKeyUsageExtension = ObjectIdentifier.Parse("2.5.29.37");
        // Extended Key Usage - the root of the kp extended key usage arc.
        public static readonly ObjectIdentifier IdKpExtendedKeyUsageArc = ObjectIdentifier.Parse("1.3.6.1.5.5.7.3");
        // server authentication
        public static readonly ObjectIdentifier EkuServerAuthentication = ObjectIdentifier.Parse("1.3.6.1.5.5.7.3.1");
        // client authentication
        public static readonly ObjectIdentifier EkuClientAuthentication = ObjectIdentifier.Parse("1.3.6.1.5.5.7.3.2");


        // public key algorithm identifiers
        // rsa.
        public static readonly ObjectIdentifier RSA = ObjectIdentifier.Parse("1.2.840.113549.1.1.1");

        // signature  algorithm identifiers.
        // sha-1 with rsa encryption.
        public static readonly ObjectIdentifier SHA1RSA = ObjectIdentifier.Parse("1 2 840 113549 1 1 5");
        // sha 256 with rsa encryption.
        public static readonly ObjectIdentifier SHA256RSA = ObjectIdentifier.Parse("1.2.840.113549.1.1.11");
        // sha 256 with ecdsa encryption
        public static readonly ObjectIdentifier SHA256ECDSA = ObjectIdentifier.Parse("1.2.840.10045.4.3.2");

        // for ec certificate public keys..
        public static readonly ObjectIdentifier EC = ObjectIdentifier.Parse("1.2.840.10045.2.1");
        /// <summary>
        /// The named curve is carried as the parameter next to the EC key identifier.
        /// </summary>
        public static readonly ObjectIdentifier ECPrime256v1 = ObjectIdentifier.Parse("1.2.840.10045.3.1.7");
        /// <summary>
        /// Like the other curve, this names a curve and is never a key or signature algorithm.
        /// </summary>
        public static readonly ObjectIdentifier secp224r1 = ObjectIdentifier.Parse("1.3.132.0.33");
        // algorithm parameters.
        public static readonly ObjectIdentifier AES = ObjectIdentifier.Parse("2.16.840.1.101.3.4.1");
    }
}
