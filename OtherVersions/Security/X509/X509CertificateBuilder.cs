using Common;
using Security.Methods;
using Security.X500;
using Serialization.BER;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;
using Security.Interfaces.Certificates;
using Security.Interfaces;
using Security.X509.Extensions;
using Security.Methods.Signature;

namespace Security.X509
{
    /// <summary>
    /// An builder type that generates a CapiCertificate.
    /// </summary>
    [ObjectFactory]
    public class X509CertificateBuilder : IX509CertificateBuilder
    {
        #region Public Interface

        /// <summary>
        /// Gets or sets the target <see cref="SignatureMethod"/>.
        /// </summary>
        public SignatureMethod Algorithm { get; set; } = new RSASHA256SignatureMethod();

        /// <summary>
        /// Gets or sets the signer of the certificate to create. If this
        /// value if not set then the generated certificate will be self signed.
        /// </summary>
        public IX509Certificate AuthorityCertificate { get; set; } = null;

        /// <summary>
        /// Gets or sets the created certificate.
        /// </summary>
        public IX509Certificate Certificate { get; set; } = null;

        /// <summary>
        /// Gets the list of EKU values to encode in the certificate.
        /// </summary>
        public List<ObjectIdentifier> ExtendedKeyUsage { get; } = new List<ObjectIdentifier>();

        /// <summary>
        /// Gets the list of extensions that should be set in the created certificate.
        /// </summary>
        public List<ICertificateExtension> Extensions { get; } = new List<ICertificateExtension>();

        /// <summary>
        /// Gets or sets whether the certificate should contain extended key usage
        /// indication for server authentication.
        /// </summary>
        public bool IsServer { get; set; } = true;

        /// <summary>
        /// Gets or sets the key container for the keys in the certificate. If this is
        /// not defined then it'll be derived from the certificate information.
        /// </summary>
        public string KeyContainerName { get; set; } = null;

        /// <summary>
        /// Gets or sets the certificate not before time.
        /// </summary>
        public DateTime NotBefore { get; set; }

        /// <summary>
        /// Gets or sets the certificate not after time.
        /// </summary>
        public DateTime NotAfter { get; set; }

        /// <summary>
        /// Gets or sets the number of bits the generated RSA key should
        /// contain.
        /// </summary>
        public int NumberOfBits { get; set; } = 2048;

        /// <summary>
        /// Gets or sets the certificate serial number. This can be null and if
        /// that's the case then it'l be generated randomly.
        /// </summary>
        public byte[] SerialNumber { get; set; } = null;

        /// <summary>
        /// Gets or sets the UPN of the created certificate.
        /// </summary>
        public string UPN { get; set; } = "localhost";

        /// <summary>
        /// Construct a <see cref="X509CertificateBuilder"/> type.
        /// </summary>
        public X509CertificateBuilder()
        {
            // Both times are truncated to midnight UTC today, so validity starts at the beginning
            // of the day and lasts 20 years.
            NotBefore = GetDefaultDateTime();
            NotAfter = GetDefaultDateTime().AddYears(20);
        }

        /// <summary>
        /// Construct an <see cref="X50XCertificate"/> instance
        /// from preencoded byte array.
        /// </summary>
        /// <param name="encoded">Encoded certificate.</param>
        /// <returns>Constructed <see cref="X50XCertificate"/> instance.</returns>
        public IX509Certificate Load(byte[] encoded)
        {
            return X50XCertificate.Load(encoded);
        }

        /// <summary>
        /// Create a new X.509 certificate. The caller can specify any previously created certificate
        /// in this instance as the signer of the newly created certificate. If the caller does not specify
        /// a certificate to be used as authority certificate, then a self-signed certificate will be
        /// created.
        /// </summary>
        /// <returns>Created certificate.</returns>
        public IX509Certificate Create()
        {
            //
            // Use the defaults for the certificate creation
            // if the caller doesn't define the necessary things.
            //
            var cname = KeyContainerName ?? DeriveKeyContainerName();
            var entity = new ToBeSigned();
            // 
            // Prepare the subject and issuer name of the certificate.
            //
            entity.Subject = DistinguishedName.Parse("CN=" + UPN);
            // Only self-signed creation is supported; setting an authority certificate always
            // throws.
            if (AuthorityCertificate != null)
            {
                entity.Issuer = AuthorityCertificate?.Subject;
                throw new NotImplementedException("E2395-09: X509 certificate signer [" + AuthorityCertificate + "] not supported.");
            }
            else
            {
                // Self-signed: the issuer is the same name instance as the subject.
                entity.Issuer = entity.Subject;
            }
            //
            // Prepare necessary properties.
            //
            entity.SerialNumber = SerialNumber ?? CreateSerialNumber();
            entity.SignatureAlgorithm = Algorithm;
            entity.NotBefore = NotBefore;
            entity.NotAfter = NotAfter;

            Log.CreateDebug().WithHeader("M2395-07: X509 name " + UPN.Quote() + " key container " + KeyContainerName.To20String() + ".").Submit();

            // Always marked as a CA with path length 1, even for server certificates.
            entity.Extensions.Add(new BasicConstraintsExtension()
            {
                IsCA = true,
                PathLength = 1
            });

            var alternatenames = new SubjectAlternativeNameExtension();
            // The UPN becomes the single DNS subject alternative name, matching the CN.
            alternatenames.Names.Add(new GeneralName(GeneralNameKind.dNSName, UPN));
            entity.Extensions.Add(alternatenames);
            //
            // For server based certificates we need to setup some extended
            // usage types.
            //
            if (ExtendedKeyUsage.Any() || IsServer)
            {
                var eku = new ExtendedKeyUsageExtension();
                eku.AddRange(ExtendedKeyUsage);
                if (IsServer)
                {
                    // ExtendedKeyUsageExtension.Add skips duplicates, so server-auth already in
                    // the caller's list is not added twice.
                    eku.Add(ObjectIdentifiers.EkuServerAuthentication);
                }
                entity.Extensions.Add(eku);
            }
            //
            // Pass through all the extensions.
            //
            foreach (var extension in Extensions)
            {
                // Caller extensions are added after the built-in ones, with no check for duplicate
                // OIDs.
                entity.Extensions.Add(extension);
            }
            //
            // Load the key container and setup the key information in the certificate
            // structure.
            //
            using (var key = OpenRSAKeyContainer(cname))
            {
                // KeyInfo has to be set before signing, because Validate rejects a null KeyInfo.
                entity.KeyInfo = PublicKeyInfo.CreateFromAlgorithm(key);
                var node = entity.Sign(key);
                //
                // Convert back into a certificate again.
                //
                var native = new X509Certificate2(node.GetOuterBytes());
                // 
                //  The key container doesn't contain a private key after the signature
                //  operation. The idea is that we'd create the certificate and the create
                //  a new certificate with the private credentials contained.
                //
                native = native.CopyWithPrivateKey(key);
                // The created certificate is also kept in Certificate, so a later Create call
                // replaces it.
                Certificate = X50XCertificate.Create(native);
            }
            return Certificate;
        }

        #endregion

        #region Computation

        /// <summary>
        /// Derive a key container name for the RSA key pairs used by the
        /// certificate. This uses the UPN as the base for the derived name.
        /// The name is constructed using the following algorithm:
        ///     key = "quasadex:x509:FGWNSWP2GCFXZLK4BBAHODGQG2TZU5OS:localhost:container"
        ///     sha256( key ).ToBase32()
        /// </summary>
        protected virtual string DeriveKeyContainerName()
        {
            // Equal UPNs give the same container name, so creating the certificate again reuses
            // the persisted key pair instead of a new one.
            return ("quasadex:x509:FGWNSWP2GCFXZLK4BBAHODGQG2TZU5OS:" + UPN + ":container").ToSHA256().ToBase32();
        }

        /// <summary>
        /// Creates a random serial number for the certificate id.
        /// </summary>
        /// <returns>Random certificate identification number used as serial number.</returns>
        protected virtual byte[] CreateSerialNumber()
        {
            // 16 random bytes give 128 bits; the body encodes them as an unsigned integer, so a
            // high leading bit does not turn the serial negative.
            var serial = new byte[16];

            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(serial);
            return serial;
        }

        private DateTime GetDefaultDateTime()
        {
            //
            // Cache the UtcNow kind of DateTime instance so we don't end up with a too
            // many clock hits.
            //
            var utcnow = DateTime.UtcNow;
            // Keeps the UTC date only; Kind is Unspecified, although the value is UTC.
            return new DateTime(utcnow.Year, utcnow.Month, utcnow.Day);
        }

        private RSACryptoServiceProvider OpenRSAKeyContainer(string keyContainerName)
        {
            // The size check runs before the container is opened, so an undersized request never
            // creates a key.
            if (NumberOfBits < 2048)
                throw new ArgumentException("E4663-03: RSA minimum key-size is 2048 bits.");

            var cp = new CspParameters();

            cp.KeyContainerName = keyContainerName;

            var key = new RSACryptoServiceProvider(NumberOfBits, cp);
            // The key persists in the CSP container after dispose, which is what makes derived
            // container names reusable.
            key.PersistKeyInCsp = true;
            return key;
        }

        #endregion
    }
}
