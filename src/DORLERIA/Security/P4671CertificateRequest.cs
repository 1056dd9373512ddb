/*
 * Builds an RSA certificate signing request for UserName, sends it through a P4671AuthorityClient,
 * checks the returned chain and returns it with the private key attached to the first certificate.
 * Callers set PrivateKey, Location and AccessToken, add extensions, repository locations and
 * service names through the fluent With methods, and then call Execute. Service names go into one
 * shared extension, and each repository adds its own. The chain must build against
 * PfxRootCertificates and begin with a certificate whose subject matches the requested CN, or an
 * ApplicationException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DORLERIA.Exceptions;
using DORLERIA.Security.Abstract;
using Common;
using Common.Collections;
using Common.Stateful;
using Serialization.BER;

namespace DORLERIA.Security
{
    public class P4671CertificateRequest : StatefulObject
    {
        public string AccessToken { get; set; }

        public RSA PrivateKey { get; set; }

        public Uri Location { get; set; }

        public string UserName { get; set; }

        public List<X509Extension> Extensions { get; }

        public OrderedSet<string> ServiceNames { get; }

        public P4671CertificateRequest()
        {
            Extensions = new List<X509Extension>();
            ServiceNames = new OrderedSet<string>();
        }
        
        void CheckArgument(bool condition, string message)
        {
            // A null message falls back to the generic E4990-03 text.
            if (!condition)
                throw new ApplicationException(message ?? "E4990-03: argument missing.");
        }

        public P4671CertificateRequest WithExtension(X509Extension argument)
        {
            Extensions.Add(argument);
            return this;
        }

        public P4671CertificateRequest WithRepository(string repository)
        {
            // A null repository is ignored, and each non-null call adds a separate extension.
            if (repository != null)
                Extensions.Add(DigidCertificateRequestAttribute.CreateRepositoryLocations(repository));

            return this;
        }

        public P4671CertificateRequest WithServiceNames(params string[] names)
        {
            if (names != null)
                ServiceNames.AddRange(names);

            return this;
        }

        public async Task<X509Certificate2Collection> Execute()
        {
            var key = PrivateKey;

            CheckArgument(key != null, "E4990-04: private key argument required.");

            // UTF-8 encoding lets non-ASCII user names appear in the CN; for example, UserName
            // "alice" gives the subject "CN=alice".
            var subject = new X500DistinguishedName("CN=" + UserName, X500DistinguishedNameFlags.UseUTF8Encoding);
            // The request is signed with SHA-256 and PKCS#1 v1.5 padding using the caller's key.
            var certreq = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            // The service-names extension is added only when at least one name was collected, and
            // always ahead of the caller's extensions.
            if (ServiceNames.Any())
                certreq.CertificateExtensions.Add(DigidCertificateRequestAttribute.CreateServiceNames(ServiceNames.ToArray()));

            foreach (var extension in Extensions)
                certreq.CertificateExtensions.Add(extension);

            using (var client = new P4671AuthorityClient())
            {
                client.AccessToken = AccessToken;
                client.AccessToken = AccessToken;
                client.Location = Location;

                Trace(true, "M4680-08: certificate request at  " + client.Location.ToString().Quote() + " ...");

                var certcol = await client.RequestCertificate(certreq);

                // From here on, the collection is the path built by the validator rather than the
                // certificates the server sent.
                certcol = ValidateCertificateIssued(certcol, subject);

                var usercert = certcol.Cast<X509Certificate2>().First();

                // Compares against the same Format(false) text used in validation, such as
                // "CN=alice".
                if (usercert.Subject != subject.Format(false))
                    throw new ApplicationException("E4680-26: certificate subject mismatch: expected " + subject.Format(false) + ", got " + usercert.Subject.Quote() + ".");

                // CopyWithPrivateKey returns a new certificate and throws if the key does not
                // match the certificate's public key.
                usercert = usercert.CopyWithPrivateKey(key);

                // Replaces the first entry, so the result holds the key-bearing user certificate
                // followed by the rest of the path.
                certcol[0] = usercert;
                return certcol;
            }
        }

        X509Certificate2Collection ValidateCertificateIssued(X509Certificate2Collection certcol, X500DistinguishedName subject)
        {
            var v = new PfxChainValidator(PfxRootCertificates.Instance, certcol);

            // A chain that does not build against the root set stops the request before any
            // subject is checked.
            if (!v.Build())
                throw new ApplicationException("E5058-05: certificate chain validation failed.");

            var sub = subject.Format(false);
            var certs = v.CertificateChain;
            var user = certs.First();
            // The returned path is a new collection made from the built chain.
            var path = new X509Certificate2Collection(certs);

            if (user.Subject != sub)
            {
                // Logs both the server's list and the built path so the mismatch can be diagnosed
                // before the exception is thrown.
                Log.CreateWarning()
                    .WithHeader("E4812-08: certificate subject mismatch: expected " + sub.Quote() + ", got " + user.Subject.Quote() + ":")
                    .WithData(PfxCredentialExtensions.ToDebugString(certcol))
                    .WithData(PfxCredentialExtensions.ToDebugString(path))
                    .Submit();

                throw new ApplicationException("E4812-08: certificate subject mismatch.");
            }

            Trace(true, "M4707-13: credential certificate list: " +
                certs.Select(c => c.Subject).ToSeparatorList(" <- "));

            return path;
        }

    }
}
