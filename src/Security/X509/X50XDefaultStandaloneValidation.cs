/*
 * Decides acceptance for a certificate validation callback and logs rejections without repeating
 * them. ValidateCertificate first records the policy errors for the certificate in a process-wide
 * cache, then accepts only when there are none; otherwise it leaves Accepted as it was and logs a
 * warning only when that certificate's errors differ from the last ones seen.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Collections.Generic;
using Common;
using System.Net.Security;
using System.Net;
using Security.X500;
using Security.X509.Extensions;
using Serialization.BER;
using Security.Interfaces;

namespace Security.X509
{
    /// <summary>
    /// Runs a basicly certificate-chaining validatation.
    /// </summary>
    /// <remarks>
    /// This implementation does not check client certificate style "Enhanced key usage" extension ({ "KeyPurposeID.IdKPClientAuth") or server auth ({ "KeyPurposeID.IdKPServerAuth")
    /// because the support is wanting on the Microsoft platform (need manual specification -> reduces compatibility)
    /// </remarks>
    internal class X50XDefaultStandaloneValidation
    {
        public void ValidateCertificate(object sender, X50XValidationEventArgs args)
        {
            bool child;

            var snew = args.Native;
            // This runs before the success check so that a certificate whose errors clear also
            // updates the cache, and a later failure is then logged again.
            child = ReportCertificateStatus(snew, args.PolicyErrors);

            if (args.PolicyErrors == SslPolicyErrors.None)
            {
                args.Accepted = true;
                return;
            }

            // Web requests get a warning carrying the URI and host; every other sender is reported
            // through Log.Restraint.
            if (sender is HttpWebRequest request)
            {
                // only report warning level if the user is not informed already elsewhere (by an exception from the ClientAuth)
                if (child)
                {
                    Log.CreateDebug().WithSeverity(LogSeverity.Warning).WithHeader($"R2810-01: default validator did not accept certificate ({GetTag(snew)}).")
                        .WithData("PolicyErrors: " + args.PolicyErrors.ToString())
                        .WithData("RequestUri: " + request.RequestUri)
                        .WithData("Host: " + request.Host)
                        .WithStackTrace().Submit();
                }
            }
            else
            {
                if (child)
                {
                    Log.Restraint("R2617-02: certificate {0} was not accepted [{1}] by [{2}].", args.Native.Subject.Quote(), args.PolicyErrors, sender);
                }
            }
        }

        /// <summary>
        /// Shared by all instances and guarded by a lock; entries are keyed by tag and never
        /// removed.
        /// </summary>
        static Dictionary<string, SslPolicyErrors> _statuscache = new Dictionary<string, SslPolicyErrors>();

        /// <summary>
        /// The tag is the subject plus the first 8 hex characters of the certificate hash, e.g.
        /// 'CN=host, 1A2B3C4D'.
        /// </summary>
        private static string GetTag(X509Certificate certificate) => certificate.Subject + ", " + certificate.GetCertHashString().Substring(0, 8);

        /// <summary>
        /// Returns true when the tag is new or its stored errors changed, storing the new value;
        /// identical repeats return false.
        /// </summary>
        private bool ReportCertificateStatus(X509Certificate certificate, SslPolicyErrors snew)
        {
            bool status;
            SslPolicyErrors sold;

            var tag = GetTag(certificate);

            lock (_statuscache)
            {
                if (!_statuscache.TryGetValue(tag, out sold))
                {
                    _statuscache.Add(tag, snew);
                    status = true;
                }
                else
                {
                    if (sold != snew)
                    {
                        _statuscache[tag] = snew;
                        status = true;
                    }
                    else
                    {
                        status = false;
                    }
                }
            }

            return status;
        }
    }
}
