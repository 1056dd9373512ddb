/*
 * Fetches issuer certificates named in a certificate's AIA locations over HTTP. FetchIssuers tries
 * each location in turn and blocks on the async download. It keeps only downloads whose subject
 * name equals the certificate's issuer name. Mismatches and failures are logged as warnings, and
 * the loop moves on to the next location. The policy's timeout reaches the HttpClient only when it
 * is positive.
 */
using Common;
using Common.Collections;
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace DORLERIA.Security.Chain
{
    internal class AiaFetcher
    {
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void Warning(string message, params object[] data)
        {
            Trace(true, LogSeverity.Warning, message, data);
        }

        private void TraceIssuerCertRetrieved(X509Certificate2 issuercert, string uri)
        {
            Trace(true, LogSeverity.Information,
                $"M5071-11: AIA retrieved certificate {PfxCredentialExtensions.GetTruncatedSubjectName(issuercert, 40).Quote()} from {uri.Quote()}.",
                ObjectDebugFormatter.ToDebugString(new { CertHash = issuercert.GetCertHashString(), Issuer = issuercert.Issuer.Quote() })
                );
        }

        public IEnumerable<X509Certificate2> FetchIssuers(X509Certificate2 cert, ChainPolicy policy)
        {
            // Results are collected with CertificateComparer, so that comparer decides which
            // downloads from different locations count as the same issuer.
            OrderedSet<X509Certificate2> result = 
                new OrderedSet<X509Certificate2>(new CertificateComparer());

            List<string> aiaLocations = PfxCredentialExtensions.GetAIALocations(cert).ToList();

            if (aiaLocations.Any())
            {
                foreach (var location in aiaLocations)
                {
                    try
                    {
                        // Result blocks the calling thread until the download ends; a failed task
                        // surfaces as an AggregateException, which the catch logs for this
                        // location before the loop continues.
                        X509Certificate2 issuer = this.DownloadIssuerCertificate(location, policy.UrlRetrievalTimeout).Result;

                        if (issuer is not null)
                        {
                            // A download whose subject differs from the certificate's issuer name
                            // is dropped, since it cannot be the next link of this chain.
                            if (DistinguishedNameComparer.AreEqual(cert.IssuerName, issuer.SubjectName))
                            {
                                TraceIssuerCertRetrieved(issuer, location);
                                result.Add(issuer);
                            }
                            else
                            {
                                Warning("W5071-07: AIA certificate returned from " + location.Quote() + " did not match issuer-name.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Warning("W5071-10: certificate download from " + location.Quote() + " failed:", location, ex);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Passes a zero timeout, which leaves the HttpClient's default timeout in place because
        /// the private overload applies only positive values.
        /// </summary>
        public async Task<X509Certificate2> DownloadIssuerCertificate(string location)
        {
            return await DownloadIssuerCertificate(location, TimeSpan.Zero).ConfigureAwait(false);
        }

        private async Task<X509Certificate2> DownloadIssuerCertificate(string location, TimeSpan timeout)
        {
            // Each download gets its own client, disposed once the response body has been read.
            using (var client = new HttpClient())
            {
                if (timeout > TimeSpan.Zero) client.Timeout = timeout;

                var response = await client.GetAsync(location).ConfigureAwait(false);

                // A non-success status code throws here, so only a successful response body is
                // parsed as a certificate.
                response.EnsureSuccessStatusCode();

                byte[] content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                return new X509Certificate2(content);
            }
        }
    }
}
