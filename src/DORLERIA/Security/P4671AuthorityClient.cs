/*
 * Talks to a certificate authority service at Location through the base class's authenticated
 * HttpClient. GetAuthorityCertificate and GetDomainManifest send a GET request with the domain,
 * and for manifests the kind, in the query string, then return the body as a certificate or as raw
 * bytes. RequestCertificate first GETs Location to get the CA certificate, which only names the
 * target in a trace, then POSTs the DER signing request and imports the PKCS#7 answer. Failures
 * surface as HttpRequestException from EnsureSuccessStatusCode, or as CertificateRequestException
 * with the server's text when the POST fails.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DORLERIA.Exceptions;
using DORLERIA.Security.Abstract;
using Common;
using Serialization.BER;

namespace DORLERIA.Security
{
    public class P4671AuthorityClient : DigidServiceClient
    {
        public P4671AuthorityClient()
        {
        }

        public string DomainName { get; set; }

        public async Task<X509Certificate2> GetAuthorityCertificate()
        {
            var qp = new NameValueCollection();

            // Checked before any request; an empty name also raises ArgumentNullException.
            if (String.IsNullOrEmpty(DomainName))
                throw new ArgumentNullException(nameof(DomainName));

            qp["domain"] = DomainName;

            // Resolving a query-only reference keeps Location's path but replaces any query it
            // already had.
            var uri = new Uri(Location, "?" + UriConverter.EncodeQueryString(qp));
            var client = CreateHttpClient();
            var response = await client.GetAsync(uri);

            response.EnsureSuccessStatusCode();

            var certdata = await response.Content.ReadAsByteArrayAsync();

            // An empty body is reported as missing instead of letting the X509Certificate2
            // constructor fail on it.
            if (certdata.Length == 0)
                throw new FileNotFoundException("E4673-02: authority certificate not received.");

            var result = new X509Certificate2(certdata);
            return result;
        }

        public async Task<byte[]> GetDomainManifest(string kind)
        {
            var qp = new NameValueCollection();

            if (String.IsNullOrEmpty(DomainName))
                throw new ArgumentNullException(nameof(DomainName));

            qp["domain"] = DomainName;
            qp["kind"] = kind;

            var uri = new Uri(Location, "?" + UriConverter.EncodeQueryString(qp));
            var client = CreateHttpClient();
            var response = await client.GetAsync(uri);

            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsByteArrayAsync();
            return result;
        }

        public async Task<X509Certificate2Collection> RequestCertificate(CertificateRequest certreq)
        {
            var client = CreateHttpClient();

            // Request the authority certificate:

            var response = await client.GetAsync(Location);

            response.EnsureSuccessStatusCode();

            var cacert = await response.Content.ReadAsByteArrayAsync();
            // If the body is not a certificate, this throws before any signing request is sent.
            var rootca = new X509Certificate2(cacert);

            // CertificateRequest.CreateSigningRequest yields a DER-encoded PKCS#10 request signed
            // with the request's key.
            var signingrequest = certreq.CreateSigningRequest();

            // The BER pretty print is built even when Verbose is false, because arguments are
            // evaluated before Trace checks the condition.
            Trace(Verbose, "M4681-06: certificate request at " + rootca.Subject.Quote() + ":", BERNode.Parse(signingrequest).ToPrettyString());

            response = await client.PostAsync(Location, new ByteArrayContent(signingrequest));

            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();

                // For example, an empty body with status 403 gives "E4988-11: client certificate
                // request status Forbidden.".
                message = String.IsNullOrWhiteSpace(message) ? "E4988-11: client certificate request status " + response.StatusCode + "." :
                    "E4988-11: client certificate request failed:\n- " + message;

                throw new CertificateRequestException(message);
            }

            var issued = await response.Content.ReadAsByteArrayAsync();
            var result = new X509Certificate2Collection();

            // The response is the PKCS#7 chain of the issued certificate; the user's own key is
            // attached later by the caller.
            result.ImportPkcs7(issued);
            return result;
        }
    }
}
