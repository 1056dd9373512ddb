/*
 * Holds the server certificate as set by the caller and turns it, on first use, into a validated
 * X509Certificate2 through a Lazy that is rebuilt whenever the certificate is set. Validation
 * accepts null, or an X509Certificate2 with a private key. When a certificate's subject differs
 * from its issuer, it is reloaded together with its chain through an in-memory PFX. The server
 * forces this validation before it starts, so configuration errors surface there instead of at the
 * first connection.
 */
using Communication.Exceptions;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Data;
using Common;
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Text;

namespace Communication.Server.HTTP.Implementation.Server
{
    /// <summary> Base class for the HTTP server responsible for the server certificate </summary>
    public abstract class HttpServer07Security : HttpServer05Routing
    {
        /// <summary>
        /// The raw value as set, returned unchanged by ServerCertificate; it may be of any type
        /// until validation.
        /// </summary>
        private object _servercertificate;
        private Lazy<X509Certificate2> _certificate;

        /// <summary>
        /// The server's certificate as a <see cref="X509Certificate2" /> object.
        /// This may be null if server certificate is not used.
        /// </summary>
        public override sealed object ServerCertificate
        {
            get => _servercertificate;
            set => SetServerCertificate(value);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public HttpServer07Security()
        {
            UseCertificateReload = true;

            InvalidateCertificate();
        }

        private void InvalidateCertificate()
        {
            // A new Lazy discards any earlier result, including a cached exception. A Lazy created
            // this way stores the exception its factory throws and rethrows it on every later
            // access.
            _certificate = new Lazy<X509Certificate2>(() => ValidateServerCertificate(_servercertificate));
        }

		protected virtual X509Certificate2 ValidateServerCertificate(object argument)
		{
            X509Certificate2 certificate;

            try
            {
                // Null is a valid outcome meaning no server certificate. Any type other than
                // X509Certificate2 is logged and rejected.
                if (argument == null)
                {
                    certificate = null;
                }
                else if (argument is X509Certificate2 c)
                {
                    certificate = c;
                }
                else
                {
                    var m = "E4475-03: HTTP server [" + this + "] certificate argument [" + argument + "] was not supported.";
                    Log.Create(LogSeverity.Error).WithHeader(m).Submit();
                    throw new ArgumentException(m);
                }

                // Sanity checks.

                if (certificate != null)
                {
                    if (certificate.HasPrivateKey == false)
                    {
                        const string r = "E2283-53: HTTP server certificate private-key unavailable.";
                        throw new ArgumentException(r);
                    }

                    // Reload certificates that are not self-signed together with their chain.

                    if (UseCertificateReload && certificate.Subject.Equals(certificate.Issuer) == false)
                    {
                        try
                        {
                            certificate = ReloadViaPfxWithChain(certificate);
                            Trace(Verbose, "R4995-14: certificate " + certificate.Subject.Quote() + " was reloaded.");
                        }
                        catch (Exception e)
                        {
                            Warning(Verbose, "W4995-17: HTTP certificate reloading failed, ignored.", e);
                        }
                    }
                }
            }
            catch (Exception z)
            {
                // Argument and private-key errors reach callers wrapped in
                // HttpServerConfigurationException.
                throw new HttpServerConfigurationException("E4995-16: HTTP server certificate configuration error.", z);
            }

            return certificate;
        }

        /// <summary>
        /// Reloads the certificate together with its chain through a PFX export.
        /// </summary>
        /// <param name="credcert">Server certificate to be reloaded</param>
        /// <param name="exportable">Makes the certificate store exportable</param>
        /// <returns>Certificate as <see cref="X509Certificate2"/> object.</returns>
        private static X509Certificate2 ReloadViaPfxWithChain(X509Certificate2 credcert, bool exportable = false)
        {
            byte[] certdata;

            Check(credcert.HasPrivateKey, "E4992-11: private key required.");

            var chain = new X509Chain();
            chain.Build(credcert);

            var col = new X509Certificate2Collection(chain.ChainElements.Cast<X509ChainElement>().Select(e => e.Certificate).ToArray());
            // A chain holding only the certificate itself throws here; the caller catches that and
            // keeps the certificate it already had.
            Check(1 < col.Count, "E4992-12: server certificate chain unavailable.");

            // 32 random bytes, turned to text with ToBase32, serve as a one-time password for the
            // PFX export and its immediate re-import.
            var prand = new byte[32];
            var r = RandomNumberGenerator.Create();
            r.GetBytes(prand);

            var s = prand.ToBase32();
            certdata = col.Export(X509ContentType.Pfx, s);

            // PersistKeySet is always set; Exportable is added only when requested, and by default
            // it is not.
            var f = X509KeyStorageFlags.PersistKeySet;
            f |= exportable ? X509KeyStorageFlags.Exportable : 0;

            credcert = new X509Certificate2(certdata, s, f);

            return credcert;
        }

        internal X509Certificate2 GetServerCertificate(HttpContextLocal context)
        {
            // Runs validation on first access after each certificate change and returns the cached
            // result after that.
            return _certificate.Value;
        }

        /// <summary>
        /// Verifies the client certificate.
        /// </summary>
        internal CertificateValidationResult ValidateClientCertificate(CertificateValidationParameters p)
		{
			return OnValidateClientCertificate(p);
		}

        private void SetServerCertificate(object value)
        {
            _servercertificate = value;
            InvalidateCertificate();
        }

        protected override void OnBeforeStart()
        {
            // Reading Value here makes a bad certificate fail server start with
            // HttpServerConfigurationException.
            var _ = _certificate.Value; // Invoke and validate certificate. 

            base.OnBeforeStart();
        }
    }

    /// <summary>
    /// Abstract HTTP server base class. 
    /// </summary>
    public abstract class HttpServer0Z : HttpServer07Security
    {
        protected HttpServer0Z() : base() { }
    }
}
