/*
 * Decides whether a certificate is accepted after the framework policy checks, and logs rejections
 * without repeating itself. ValidateCertificate sets Accepted only when PolicyErrors is None;
 * otherwise Accepted keeps whatever the caller set. ReportCertificateStatus uses a static cache
 * that all instances share and a lock guards. The cache is keyed by subject plus the first eight
 * hash characters, so a message is logged only the first time a certificate is seen or when its
 * errors change.
 */
using Common;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Security.X509
{
    /// <summary>
    /// A default validator that is used when the request operates in 
    /// standalone mode, that is, without any certificate validation
    /// services.
    /// </summary>
    internal class X50XDefaultStandaloneValidation
    {
        private static Dictionary<string, SslPolicyErrors> _statuscache = new Dictionary<string, SslPolicyErrors>();

        public void ValidateCertificate(object sender, X50XValidationEventArgs args)
        {
            var c = args.Native;
            // The status is recorded before the None check, so an accepted certificate still
            // updates the cache and a later failure for it gets reported.
            var report = ReportCertificateStatus(c, args.PolicyErrors);
            //
            // Auto-accept the certificate if there's no issues, regardless of
            // whether we're in standalone or not mode.
            //
            if (args.PolicyErrors == SslPolicyErrors.None)
            {
                args.Accepted = true;
                return;
            }
            //
            // Output a detailed log message what happened with the validation
            // process.
            //
            if (sender is HttpWebRequest request)
            {
                // HttpWebRequest senders get a warning with the URI, host and stack trace; all
                // other senders go to Log.Restraint.
                if (report)
                {
                    Log.CreateDebug()
                        .WithSeverity(LogSeverity.Warning)
                        .WithHeader("R2810-01: default validator did not accept certificate (" + GetTag(c) + ").")
                        .WithData("PolicyErrors: " + args.PolicyErrors.ToString())
                        .WithData("RequestUri: " + request.RequestUri)
                        .WithData("Host: " + request.Host)
                        .WithStackTrace().Submit();
                }
            }
            else if (report)
            {
                Log.Restraint("R2617-02: certificate {0} was not accepted [{1}] by [{2}].", new object[] { args.Native.Subject.Quote(), args.PolicyErrors, sender });
            }
        }
        #region Functionality

        private static string GetTag(X509Certificate certificate)
        {
            return certificate.Subject + ", " + certificate.GetCertHashString().Substring(0, 8);
        }

        private bool ReportCertificateStatus(X509Certificate certificate, SslPolicyErrors snew)
        {
            bool repr;

            SslPolicyErrors sprev;
            var cert = GetTag(certificate);
            
            lock (_statuscache)
            {
                // Example: a first RemoteCertificateNameMismatch returns true, the same error
                // again returns false, and a switch to RemoteCertificateChainErrors returns true
                // and overwrites the entry.
                if (!_statuscache.TryGetValue(cert, out sprev))
                {
                    _statuscache.Add(cert, snew);
                    repr = true;
                }
                else if (sprev != snew)
                {
                    _statuscache[cert] = snew;
                    repr = true;
                }
                else
                {
                    repr = false;
                }
            }
            return repr;
        }

        #endregion
    }
}
