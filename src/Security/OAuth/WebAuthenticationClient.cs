/*
 * Obtains an access token from the AUTH resource under a base location by proving possession of a
 * certificate's private key. Authenticate runs three HTTP exchanges over one HttpClient. First
 * comes an unauthenticated GET that must be refused with 401. Next is a POST of the certificates
 * as PKCS#7 with a random nonce in the Authorization header, answered with 202 and an
 * RSA-encrypted secret. Last is a GET carrying the SHA-256 of the decrypted secret, whose body
 * holds the token. AuthenticationContext holds the certificate, nonce and verifier that the steps
 * share, and step three depends on the verifier that step two derives.
 */
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Uri = Common.UriConverter;


namespace Security.OAuth
{
    public class WebAuthenticationClient : StatefulObject
    {
        public String Location { get; }

        public WebAuthenticationClient(String location)
        {
            Location = location;
        }
        protected virtual bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(WebAuthenticationClient));
        protected virtual bool ShowIO => ShowVerbose;
        /// <summary>
        /// Sent as the first word of the Authorization header in steps two and three.
        /// </summary>
        public String Scheme => "A4282-01";

        private void CheckStatus(HttpWebResponse response,HttpStatusCode expected)
        {
            CheckStatus(response.StatusCode,expected);
        }
        /// <summary>
        /// Throws ApplicationException unless received equals expected; a 401 is reported as
        /// unsuccessful authentication rather than as an unexpected status.
        /// </summary>
        private void CheckStatus(HttpStatusCode received,HttpStatusCode expected)
        {
            if(expected != received) {
                if(HttpStatusCode.Unauthorized == received) {
                    throw new ApplicationException("E4282-11: authentication unsuccessful.");
                }else{
                    throw new ApplicationException("E4282-13: authentication received unexpected HTTP status "+((int)received)+", expected "+expected+".");
                }
            }
        }
        private void CheckCondition(bool condition,String message)
        {
            if(!condition) {
                throw new ApplicationException(message);
            }
        }
        /// <summary>
        /// Because this method is async, errors from any step, including an unsupported credential,
        /// fault the returned task rather than being thrown to the caller directly.
        /// </summary>
        public async Task<AccessToken> Authenticate(Object credential)
        {
            AccessToken token = null;
            var certcol = ExtractCertificate(credential);
            var context = new AuthenticationContext(this,certcol);
            // The first certificate in the set provides the subject used in tracing and the
            // private key used in step two.
            var certificate = context.Certificate;
            // All three steps target this one URL: the location with AUTH appended by
            // UriConverter.Combine.
            var location = Uri.Combine(Location,"AUTH");

            // One HttpClient for all three steps so they can share a connection. Its server
            // certificate check is the process's, as for the other requests (Mono's HttpClient
            // does not ask ServicePointManager itself).
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => ServicePointManager.ServerCertificateValidationCallback?.Invoke(m, c, ch, e) ?? e == System.Net.Security.SslPolicyErrors.None };
            using(var client = new HttpClient(handler)) {
                HttpRequestMessage request;
                HttpResponseMessage response;
                using(var cancel = new CancellationTokenSource()) {
                    for(int step=1;step<=3;++step) {
                        Trace(ShowVerbose,"M4639-01: authenticate "+certificate.Subject.Quote()+" at "+location.Quote()+" step "+step+" ...");
                        if(1 == step) {
                            request = new HttpRequestMessage(HttpMethod.Get,location);
                        }else if(2 == step) {
                            // The whole collection is exported, so every certificate passed in is
                            // sent, not just the first.
                            var pkcs7data = context.CertificateSet.ExportPkcs7();
                            var contenttype = new System.Net.Http.Headers.MediaTypeHeaderValue("application/pkcs7-mime");
                            // The 16-byte nonce is created on this first access and sent as Base32
                            // after the scheme.
                            var auth = Scheme+" "+context.Nonce_R1.ToBase32();
                            request = new HttpRequestMessage(HttpMethod.Post,location);
                            request.Headers.Add("Authorization",auth);
                            request.Content = new ByteArrayContent(pkcs7data);
                            request.Content.Headers.ContentType = contenttype;
                        }else if(3 == step) {
                            // The verifier from step two, Base32-encoded, takes the place of the
                            // nonce in the header.
                            var auth = Scheme+" "+(context.Verifier.ToBase32());
                            request = new HttpRequestMessage(HttpMethod.Get,location);
                            request.Headers.Add("Authorization",auth);
                        }else{
                            break;
                        }
                        // CancelAfter reschedules the same source, so each step gets five seconds
                        // from this point.
                        cancel.CancelAfter(5000);
                        var ctoken = cancel.Token;
                        // If an earlier step's timer has already fired, this stops the step before
                        // anything is sent.
                        ctoken.ThrowIfCancellationRequested();
                        response = await client.SendAsync(request,ctoken);
                        Trace(ShowVerbose,"M4639-01: authenticate response "+response.StatusCode+":",response.Headers.Select(e=>e.Key+": "+e.Value.ToSeparatorList()).ToSeparatorList("\n"));
                        if(1 == step) {
                            // Step one must be refused: any status other than 401, including 200,
                            // aborts authentication.
                            CheckStatus(response.StatusCode,HttpStatusCode.Unauthorized);
                        }else if(2 == step) {
                            CheckStatus(response.StatusCode,HttpStatusCode.Accepted);
                            var responsedata = await response.Content.ReadAsByteArrayAsync();

                            // The 202 body is decrypted with the certificate's RSA private key
                            // using PKCS#1 v1.5 padding, and the SHA-256 hash of the plaintext
                            // becomes the verifier sent in step three.
                            using(var rsa = context.Certificate.GetRSAPrivateKey()) {
                                var secret = rsa.Decrypt(responsedata,RSAEncryptionPadding.Pkcs1);
                                context.Verifier = secret.ToSHA256();
                            }
                        }else if(3 == step) {
                            // Any 2xx status is accepted here; otherwise CheckStatus throws and
                            // reports OK as the expected code.
                            if(!response.IsSuccessStatusCode) {
                                CheckStatus(response.StatusCode,HttpStatusCode.OK);
                            }
                            using(var s = await response.Content.ReadAsStreamAsync()) {
                                // The body is read as the serializer's tagged binary record;
                                // disposing the reader also closes the stream.
                                token = new WebAuthenticationSerializer().DeserializeToken(s);
                            }
                        }
                    }
                }
            }
            return token;
        }
        /// <summary>
        /// Copies the whole response body into memory before returning it.
        /// </summary>
        private byte[] ReadResponseBuffer(HttpWebResponse response)
        {
            using(var content = response.GetResponseStream()) {
                using(var memory = new System.IO.MemoryStream()) {
                    content.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// An HTTP error status arrives as a WebException; its response is returned so the caller
        /// can check the status, and only failures without an HTTP response are rethrown.
        /// </summary>
        private async Task<HttpWebResponse> Transact(HttpWebRequest request)
        { 
            HttpWebResponse response;
            try {
                Trace(ShowIO,"M4282-12: OAWAC <---- "+request.Method+(request.Method == "POST" ? " "+request.ContentType : ""),((System.Collections.Specialized.NameValueCollection)request.Headers).ToDebugString());
                response = (HttpWebResponse)await request.GetResponseAsync();
                Trace(ShowIO,"M4282-12: OAWAC ----> "+response.StatusCode,((System.Collections.Specialized.NameValueCollection)response.Headers).ToDebugString());
            }catch(WebException ex) {
                WebResponse wr = ex.Response;
                if(wr is HttpWebResponse) {
                    response = (HttpWebResponse)wr;
                }else{
                    throw ex.PreserveStackTrace();
                }
            }
            return response;
        }
        /// <summary>
        /// A single certificate is wrapped in a new collection, and a collection is used as given;
        /// null or any other type throws NotSupportedException.
        /// </summary>
        private X509Certificate2Collection ExtractCertificate(Object acredential)
        {
            X509Certificate2Collection credentialset;
            if(acredential is X509Certificate2) {
                var credentialone = (X509Certificate2)acredential;
                credentialset = new X509Certificate2Collection(credentialone);
            }else if(acredential is X509Certificate2Collection) {
                credentialset = (X509Certificate2Collection)acredential;
            }else{    
                throw new NotSupportedException("E4287-04: OAWAC certificate argument ["+acredential+"] was not supported.");
            }
            return credentialset;
        }

        /// <summary>
        /// Builds a keep-alive request to the same AUTH URL, with Timeout and ReadWriteTimeout both
        /// set to five seconds.
        /// </summary>
        private HttpWebRequest CreateRequest(String method)
        {
            var ruri = Uri.Combine(Location,"AUTH");
            var request = WebRequest.CreateHttp(ruri);
            request.KeepAlive = true;
            request.Method = method;
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            return request;
        }

        /// <summary>
        /// Per-call state shared by the three steps; each Authenticate creates a new context and
        /// therefore a new nonce.
        /// </summary>
        private class AuthenticationContext
        {
            public X509Certificate2 Certificate { get; }
            public X509Certificate2Collection CertificateSet { get; }
            private readonly Lazy<byte[]> _nonce;
            public byte[] Nonce_R1 => _nonce.Value;
            public byte[] Verifier { get; set; }
            public bool IsComplete { get; }
            public WebAuthenticationClient Parent { get; }

            public AuthenticationContext(WebAuthenticationClient parent,X509Certificate2Collection certcol)
            {
                Parent = parent;
                CertificateSet = certcol;
                // An empty collection throws here, before any request is sent.
                Certificate = certcol[0];
                _nonce = new Lazy<byte[]>(ValidateNonce);
            }
            /// <summary>
            /// Makes 16 bytes from the system random generator once per context and traces them in
            /// hex.
            /// </summary>
            private byte[] ValidateNonce()
            {
                var data = new byte[16];
                RandomNumberGenerator.Create().GetBytes(data);
                Parent.Trace(Parent.ShowVerbose,"M4286-04: OAWAC using R1 "+data.ToHex()+".");
                return data;
            }
        }
    }
}
