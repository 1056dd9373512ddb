using System;
using System.Linq;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using Communication.Interfaces;
using System.Web;
using System.Web.SessionState;

using Communication.Server.DIGID.Abstract;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// Serves issuer certificates as raw DER bytes. The last path segment picks the certificate:
    /// "root" and "dsca" are reserved, and any other name is looked up as a domain.
    /// </summary>
    public class P4671CaIssuersHandler : CommonHandlerBase, Communication.Interfaces.IHttpHandler
    {
        public IP4671CertificateAuthority Authority { get; set; }

        #region Operation

        /// <summary>
        /// Handles http requests for the certificate, ususally from the browser 
        /// </summary>
        /// <param name="context">http context of the request for the certificate file</param>
        /// <remarks>
        /// This handles the file: 
        /// "/issuers/root.cer" provisions the root authority certificate.
        /// "/issuers/dsca.cer" provisions the CA issuers certificate.
        /// "/issuers/*.cer" provisions the certificate of a domain.
        /// </remarks>
        public void ProcessRequest(HttpContextBase context)
        {
            var response = context.Response;
            string domain = null;

            try
            {
                var path = context.Request.Path;

                // E5038-05: Issuer inquiry requires a domain specification.
                var name = PathBuilder.Parse(path).LastOrDefault();

                // An empty or missing last segment answers 403 and returns early. The finally
                // block still runs and logs it as not found.
                if (string.IsNullOrEmpty(name))

                {
                    response.StatusCode = 403;
                    response.ContentType = "text/plain";
                    response.Write("M5038-03: domain specification required.");
                    return;
                }

                domain = name;

                // E5038-06: We assume the suffix is the DOT and the file extension.
                if (domain.EndsWith(".cer"))
                {
                    // Only a lowercase ".cer" suffix is stripped, and the name is not lowercased.
                    // So "ROOT.cer" goes to the domain lookup as "ROOT", not to the root case.
                    domain = domain.Substring(0, domain.Length - 4);
                }

                // E5038-07: Fnd a certificate with the file sans suffix.
                byte[] cert;
                switch (domain)
                {
                    case "root":
                        // E5038-06: Provision the root domain certificate.
                        cert = Authority.GetCertificate(CertificatePurpose.Root).RawData;
                        break;
                    case "dsca":
                        // E5038-06: Provision the CA issuers certificate.
                        cert = Authority.CAExportCertificate();
                        break;
                    default:
                        // E5038-08: Provision the domain certificate.
                        cert = Authority.GetAuthorityCertificate(domain);
                        break;
                }

                // E5038-09: Return certificate found.
                if (cert != null)
                {
                    // The status is left at its default of 200, which the finally block reads as
                    // found.
                    response.ContentType = "application/pkix-cert";
                    response.OutputStream.Write(cert);
                }

                // E5038-10: Else return an error code and MIME-style message.
                else
                {
                    response.StatusCode = 404;
                    response.ContentType = "text/plain";
                    response.Write("M5038-05: domain certificate unavailable.");
                }
            }
            finally
            {
                // Success is judged only by status 200. Any other status is logged at error level
                // even when verbose output is off.
                bool found = 200 == response.StatusCode;

                if (ShowVerbose || !found)
                {
                    Log.
                    Create(found ? LogSeverity.Notice : LogSeverity.Error)
                    .WithEventCode("DIGID.DSCA.CaIssuers.Query." + response.StatusCode)
                    .WithHeader("M5048-03: ISSUERS certificate authority " + domain.Quote() + " " + (found ? "found" : "NOT found") + ".")
                    .Submit();
                }
            }
        }
        
        #endregion
    }
}
