using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Common;
using Security.P4661;

using DORLERIA.Security.Data;

namespace DORLERIA.Security
{
    /// <summary>
    /// Creates a self-signed credential for a user: an RSA key (2048 bits unless given) and an
    /// end-entity certificate named by the user's common name, carrying the repository location
    /// and the extended key usages asked for; it is saved to the certificate store or to the
    /// user's PFX file.
    /// </summary>
    public static class DORLERIACertificateFactory
    {
        public static SecurityStatusResult CreateCredential(CredentialParameters p)
        {
            if (string.IsNullOrWhiteSpace(p.Name))
                throw new ArgumentException("E4831-02: username or filename required.");

            var algorithm = p.Algorithm ?? "RSA";
            if (!"RSA".Equals(algorithm, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"E4831-03: key algorithm {algorithm.Quote()} was not supported.");

            string password = null;
            p.Password?.GetPlainText(out password);

            byte[] pkcs12;
            using (var key = RSA.Create(0 < p.NumberOfBits ? p.NumberOfBits : 2048))
            {
                var request = new CertificateRequest(new X500DistinguishedName("CN=" + p.Name), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

                if (p.ExtendedKeyUsage != null && 0 < p.ExtendedKeyUsage.Length)
                {
                    var usages = new OidCollection();
                    foreach (var usage in p.ExtendedKeyUsage)
                        usages.Add(new Oid(usage));
                    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(usages, false));
                }

                if (p.RepositoryURI != null)
                    request.CertificateExtensions.Add(new P4661CertificateExtension(null, new[] { p.RepositoryURI }));

                var today = DateTimeOffset.UtcNow.Date;
                using (var created = request.CreateSelfSigned(today, today.AddYears(20)))
                {
                    pkcs12 = created.Export(X509ContentType.Pfx, password);
                }
            }

            var cert = new X509Certificate2(pkcs12, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            // Mono writes a private parameter that begins with a zero byte as an INTEGER its BTLS
            // refuses, so it drops such a key (about one in eighty): the credential is made again.
            if (!cert.HasPrivateKey)
                return CreateCredential(p);
            var result = new SecurityStatusResult
            {
                CommonName = p.Name,
                UserName = cert.ExtractUserName(),
                HasPrivateKey = cert.HasPrivateKey,
                KeyID = cert.GetDORLERIAKeyIdentifier().ToBase32(),
                RepositoryURI = p.RepositoryURI,
                CertHashString = cert.GetCertHashString()
            };

            if (p.UseStore)
            {
                var location = p.UseMachineStore ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
                using (var store = new X509Store(p.StoreName ?? "MY", location))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(cert);
                }
            }
            else
            {
                var filename = PfxProtectionService.DerivePfxFileName(p);
                if (File.Exists(filename) && !p.OverwriteExisting)
                    throw new IOException($"E4831-04: credential file {filename.Quote()} already exists.");

                File.WriteAllBytes(filename, pkcs12);
                result.FileName = filename;
            }

            return result;
        }
    }
}
