using System;
using System.Collections.Generic;
using System.Linq;
using Serialization.BER;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Security.X500;
using Security.Interfaces.Certificates;
using Security.Methods;
using System.Diagnostics.Contracts;
using Security.X509.Extensions;
using System.Diagnostics.CodeAnalysis;
using Security.Interfaces;

namespace Security.X509
{

    /// <summary>
    /// Creates an X.509 based *Certificate* with applicable private and public keys.
    /// </summary>
    [ObjectFactory]
    public class X509CertificateBuilder : IX509CertificateBuilder
    {

        /// <summary>
        /// Defaults give a self-signed 2048-bit RSA/SHA-256 server certificate for "localhost",
        /// valid twenty years from midnight UTC today.
        /// </summary>
        public X509CertificateBuilder()
        {
            Algorithm = new Security.Methods.Signature.RSASHA256SignatureMethod();
            ExtendedKeyUsage = new List<ObjectIdentifier>();
            Extensions = new List<ICertificateExtension>();

            // Truncated to the date, so two builders made the same day get identical validity
            // windows.
            NotBefore = GetDefaultDateTime();

            NumberOfBits = 2048;
            UPN = "localhost";

            IsServer = true;
            NotAfter = GetDefaultDateTime().AddYears(20);
        }

        public SignatureMethod Algorithm { get; set; }

        /// <summary>
        /// If the AuthorityCertificate is null, a self-signed certificate is created.
        /// </summary>
        public IX509Certificate AuthorityCertificate { get; set; }

        public IX509Certificate Certificate { get; set; }

        public List<ObjectIdentifier> ExtendedKeyUsage { get; }

        public List<ICertificateExtension> Extensions { get; }

        public bool IsServer { get; set; }

        public string KeyContainerName { get; set; }

        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public int NumberOfBits { get; set; }
        /// <summary>
        /// If null a new serial number is created and randomly initialized.
        /// </summary>
        public byte[] SerialNumber { get; set; }

        /// <summary>
        /// Usually set to "localhost", defines both the name (CN=) and the DNS parameter of the Subject Alternate Name extension.
        /// </summary>
        public string UPN { get; set; }

        public IX509Certificate Load(byte[] encoded) => X50XCertificate.Load(encoded);

        /// <summary>
        /// Builds, signs and returns a self-signed certificate, also storing it in Certificate.
        /// Running it twice with the same UPN and no KeyContainerName reuses the same persisted
        /// key.
        /// </summary>
        public IX509Certificate Create()
        {
            // A null KeyContainerName gives a name derived from UPN, so the same UPN always maps
            // to the same key container.
            var keyContainerName = KeyContainerName ?? DeriveKeyContainerName();

            var tobe = new ToBeSigned {Subject = DistinguishedName.Parse("CN=" + UPN)};

            // Any non-null authority throws here, so only self-signed certificates can be
            // produced.
            if (AuthorityCertificate != null)
            {
                tobe.Issuer = AuthorityCertificate.Subject;
                throw new NotImplementedException($"E2395-09: X509 certificate signer [{AuthorityCertificate}] not supported.");
            }

            // Issuer equals Subject, which makes the result self-signed.
            tobe.Issuer = tobe.Subject;
            tobe.SerialNumber = SerialNumber ?? CreateSerialNumber();
            tobe.SignatureAlgorithm = Algorithm;
            tobe.NotBefore = NotBefore;
            tobe.NotAfter = NotAfter;

            // This logs the KeyContainerName property, not the derived name actually used, so it
            // may show null.
            Log.CreateDebug().WithHeader($"M2395-07: X509 name {UPN.Quote()} key container {KeyContainerName.To20String()}.").Submit();

            // jsut added to get networking stuff to work. would be nice to have it work in a more civilized manner.
            tobe.Extensions.Add(new BasicConstraintsExtension {IsCA = true, PathLength = 1});

            // The DNS name repeats UPN, so the SAN and the CN always agree.
            var san = new SubjectAlternativeNameExtension();
            san.Names.Add(new GeneralName(GeneralNameKind.dNSName, UPN));
            tobe.Extensions.Add(san);

            // An EKU extension is emitted when callers supply OIDs or IsServer asks for
            // server authentication.
            if (ExtendedKeyUsage.Any() || IsServer)
            {
                var eku = new ExtendedKeyUsageExtension();

                // The OIDs supplied by the builder are appended to the builder instance (for now).

                eku.AddRange(ExtendedKeyUsage);

                // Add skips duplicates, so a caller-supplied server-auth OID is not repeated.
                if (IsServer)
                {
                    // For the key-usage and certificate-type extensions, see relevant RFCs for why these are included.
                    eku.Add(ObjectIdentifiers.EkuServerAuthentication);
                }

                tobe.Extensions.Add(eku);
            }

            // Caller extensions go after the built-in ones; nothing stops a second extension with
            // the same ID.
            foreach (var e in Extensions)
            {
                tobe.Extensions.Add(e);
            }

            X50XCertificate created;

            // The public key must be set before Sign, because signing encodes the tbs content
            // including KeyInfo.
            using (var keypair = OpenRSAKeyContainer(keyContainerName))
            {
                tobe.KeyInfo = PublicKeyInfo.CreateFromAlgorithm(keypair);
                var signature = tobe.Sign(keypair);

                var certificate = new X509Certificate2(signature.GetOuterBytes());
                // CopyWithPrivateKey binds the persisted container, so the key stays usable after
                // the provider is disposed.
                certificate = certificate.CopyWithPrivateKey(keypair);

                created = X50XCertificate.Create(certificate);
            } // dispose keypair

            Certificate = created;
            return created;
        }

        protected virtual string DeriveKeyContainerName()
        {
            // The hash output is a fixed length, so any UPN gives a container name of the same
            // size.
            return $"quasadex:x509:FGWNSWP2GCFXZLK4BBAHODGQG2TZU5OS:{UPN}:container".ToSHA256().ToBase32();
        }

        protected virtual byte[] CreateSerialNumber()
        {
            // 16 random bytes, i.e. 128 bits; the top bit may be set, so the DER INTEGER may
            // encode as negative unless the encoder pads it.
            var serialx = new byte[16];
            RandomNumberGenerator.Create().GetBytes(serialx);
            return serialx;
        }

        private DateTime GetDefaultDateTime()
        {
            var utc = DateTime.UtcNow;
            return new DateTime(utc.Year, utc.Month, utc.Day);
        }

        /// <summary>
        /// Open or create a new RSA key in persisted Microsoft Platform CSP Key Container.
        /// </summary>
        /// <remarks>
        /// Note that the MS CSP Key container cannot be renamed after creation, and requires a rather odd combination of user/machine key and that the resulting RSACryptoServiceProvider is not disposed, etc. 
        /// </remarks>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private RSACryptoServiceProvider OpenRSAKeyContainer(string keyContainerName)
        {
            // Checked before opening the container so a too-small request never creates or touches
            // a persisted key.
            if (NumberOfBits < 2048)
            {
                // A validation error will be raised in the cert attribute as well, but it is required for the builder as well, so the cert cannot be built.
                throw new ArgumentException("E4663-03: RSA minimum key-size is 2048 bits.");
            }

            var csp = new CspParameters { KeyContainerName = keyContainerName };

            // If the container already exists, its stored key is returned and NumberOfBits does
            // not resize it.
            var key = new RSACryptoServiceProvider(NumberOfBits, csp);

            // Persisting keeps the key in the CSP after disposal, so later runs reopen the same
            // key.
            key.PersistKeyInCsp = true;

            return key;
        }
    }
}
