/*
 * Handles a two-step challenge–response sign-in. In the first request the client sends its
 * certificate, either raw or as PKCS#7, and puts nonce R1 in the Authorization header. The server
 * then creates R2, derives a secret from both nonces, passes the secret's SHA-256 verifier and a
 * random access token to DA.AuthRequest, and sends back the secret encrypted with the
 * certificate's RSA public key in a 202 reply. In the second request the client presents a
 * verifier, and the result of DA.AuthValidate decides between a 200 reply with a serialized access
 * token and a 403. Any other request gets a 401 with the scheme challenge.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Common.Logging;
using Serialization;
using Security.Context;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Converters;

namespace DRATAVEL.Network.Host
{
    /// Network service host, AUTH method (CUBE-AUTH WEB)
    ///
    internal class CUBE_AUTH
    : WebTask
    {
        /// <summary>
        /// Sent as the WWW-Authenticate challenge on 202 and 401 replies, required as the first
        /// word of the Authorization header in the first step, and appended to x-application/ to
        /// form the challenge content type.
        /// </summary>
        public static string Scheme { get { return ("A4282-01"); } }

        public static string TokenContentType = ("x-application/a4282-01");

        public IClientCertificateManager CCM { get { return (Dispatcher.Server.CCM); } }

        public CUBE_AUTH(WebCallContext cc): base(cc)
        {
        }

        /// <summary>
        /// Verbose tracing is on when the base class enables it or when the authentication trace
        /// flag is enabled, so authentication can be traced on its own.
        /// </summary>
        protected override bool ShowVerbose
        { get { return (base.ShowVerbose || (Common.ClassTrace.IsTraceEnabled(typeof(Diagnostics.DRATAVELAuthenticationTraceFlag)))); } }

        protected override bool OnBegin()
        {
            // The content type is tested before the Authorization header, so a certificate body
            // starts a new exchange even when the header also holds a value.
            var type = (Request.ContentType);
            var authorization = (Request.Headers["Authorization"]);
            this.Trace(ShowVerbose, "R4281-19: WAS method " + Request.HttpMethod + (!string.IsNullOrWhiteSpace(type) ? " content " + type.Quote() : "") + " authorization " + (string.IsNullOrWhiteSpace(authorization) ? "none" : "present") + " ...");
            ////////////////////////
            if (type == ("x-application/x509-certificate"))
            {
                // client sends initial request for service with img-cert

                // validate presented certificate first
                X509Certificate2 clientcert = new X509Certificate2(GetRequestContentBytes());
                AuthenticationContext actx = new AuthenticationContext(this, clientcert);
                // R1 must be set here, before Verifier is first read, because Secret is computed
                // only once, from R1 and R2, on first access.
                actx.Nonce_R1 = ExtractNonce(); // client first nounce

                this.Trace(ShowVerbose, "M4282-10: WAS authenticate " + clientcert.Subject.Quote() + " ...");

                // create a server request
                AuthRequestParameters ap = new AuthRequestParameters();
                ap = CertificateConverter.PopulateCertificateParameters(clientcert, ap);
                // Reading Verifier forces R2 and Secret to be generated, and AccessToken yields a
                // new random token; the same cached Secret is encrypted into the reply below, so
                // the verifier stored here and the reply come from one value.
                DA.AuthRequest(actx.Verifier, actx.AccessToken, ap);

                // critical part - must either return or pack and send
                Response.StatusCode = ((int)202);
                Response.AddHeader("WWW-Authenticate", Scheme);
                Response.ContentType = ("x-application/" + Scheme);
                // ProtectedSecret is Secret encrypted with the certificate's RSA public key, so
                // only the holder of the matching private key can recover it.
                Response.OutputStream.Write(actx.ProtectedSecret);
            }
            else if (type == ("application/pkcs7-mime"))
            {
                // consruct actx for secret and nonce management 
                X509Certificate2Collection certcol = new X509Certificate2Collection();
                // The PKCS#7 body may carry several certificates; AuthenticateStart resolves them
                // through one credential before the same challenge is sent.
                certcol.ImportPkcs7(GetRequestContentBytes());
                AuthenticationContext actx = AuthenticateStart(certcol);
                SendChallengeResponse(actx);
            }
            else if (TryExtractVerifier(authorization) is byte[] verifier)
            {
                // The verifier is whatever the second Authorization word decodes to; Verifier on
                // the server side is the SHA-256 of Secret.
                object result = DA.AuthValidate(verifier);

                // Only an AuthTokenData result earns a token; any other object, or null, falls
                // through to a 403 with a warning.
                if (result is AuthTokenData atd)
                {
                    ////
                    global::Security.OAuth.AccessToken accesstoken = new global::Security.OAuth.AccessToken();
                    accesstoken.access_token = (atd.AccessToken);
                    accesstoken.expires_in = (atd.ExpiresIn);

                    byte[] acbytes = new global::Security.OAuth.WebAuthenticationSerializer().SerializeToken(accesstoken);

                    /// critical part - must either return or pack and send
                    Response.StatusCode = ((int)200); // authentication successful
                    Response.ContentType = (TokenContentType);
                    Response.OutputStream.Write(acbytes);

                    this.Trace(ShowVerbose, "M4287-09: WAS authentication successful, token created.");
                }
                else
                {
                    this.Warning(true, "W4352-12: WAS token [" + (result?.ToString()) + "] was not supported.");

                    /// critical part - must either return or pack and send
                    Response.StatusCode = ((int)403); // unsupported request
                }
            }
            else
            {
                /// critical part - must either return or pack and send
                Response.StatusCode = ((int)401); // authentication rejected
                // With no recognized body and no decodable verifier, the 401 carries the scheme
                // challenge so the client can start the certificate step.
                Response.AddHeader("WWW-Authenticate", Scheme);
            }
            ////////////////////////
            return (true);
        }
        ////////
        private AuthenticationContext AuthenticateStart(X509Certificate2Collection certcol)
        {
            AuthenticationContext actx = (null);
            // The certificate set is opened as a security context; the challenge is encrypted to
            // the certificate it returns, while the request parameters are filled from the context
            // itself.
            global::Security.Context.ISecurityContext uic = (Dispatcher.Server.Protection.OpenCredential(certcol));
            X509Certificate2 image = (uic.GetX509Certificate2(false));
            actx = new AuthenticationContext(this, image);
            actx.Nonce_R1 = ExtractNonce(); // client first nounce

            this.Trace(ShowVerbose, "M4282-10: WAS authenticate " + uic.UserName.Quote() + " ...");

            // create a server request
            AuthRequestParameters ap = new AuthRequestParameters();
            ap = CertificateConverter.PopulateCertificateParameters(uic, ap);
            DA.AuthRequest(actx.Verifier, actx.AccessToken, ap);
            return (actx);
        }
        ////////
        private void SendChallengeResponse(AuthenticationContext actx)
        {
            /// critical part - must either return or pack and send
            Response.StatusCode = ((int)202);
            Response.AddHeader("WWW-Authenticate", Scheme);
            Response.ContentType = ("x-application/" + Scheme);
            Response.OutputStream.Write(actx.ProtectedSecret);
        }
        ////////
        private byte[] TryExtractVerifier(string value)
        {
            value = (string.IsNullOrWhiteSpace(value) ? null : value);
            byte[] verifier = null;
            if (null != value)
            {
                // The split gives at most two parts, the first word and the rest; the first word
                // is not compared to Scheme here, unlike ExtractNonce, so a header such as X ABCD
                // yields the decoded bytes of ABCD.
                string[] part = value.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if ((1 < part.Length) && Base32Encoding.TryGetBytes(part[1], out byte[] nonce))
                {
                    verifier = nonce;
                }
            }
            // This is null when the header is missing or blank, has no second part, or holds a
            // second part that is not valid base32; OnBegin then answers 401.
            return (verifier);
        }
        ////////
        private byte[] ExtractNonce()
        {
            string value = (Request.Headers["Authorization"]);
            value = (string.IsNullOrWhiteSpace(value) ? null : value);
            // The header must be present, split into exactly two parts, start with Scheme, and
            // decode to a nonce of at least 16 bytes; a 26-character base32 string decodes to 16
            // bytes and passes.
            this.Check((null != value), "E4282-14: server response was missing authenticate header.");

            string[] part = value.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            this.Check((2 == part.Length), "E4282-15: server response malformed authenticate header.");
            this.Check((part[0] == Scheme), "E4282-16: server response bad scheme.");

            byte[] nonce = Base32Encoding.GetBytes(part[1]);
            this.Check((16 <= nonce.Length), "E4286-03: nonce must be at least 16 bytes.");
            return (nonce);
        }
        ////////
        private byte[] GetRequestContentBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            using (Stream requeststream = (this.Request.InputStream))
            {
                requeststream.CopyTo(ms);
                // The body is read to its end and the request stream is disposed, so the body can
                // be taken only once per request.
                return (ms.ToArray()); // import certificates directly from request
            }
        }
        ////////
        private class AuthenticationContext
        {
            /// <summary>
            /// Each Lazy computes its value once per context, on first read, so Verifier,
            /// ProtectedSecret and DA.AuthRequest all see the same R2 and Secret.
            /// </summary>
            private readonly Lazy<byte[]> _secret;
            private readonly Lazy<byte[]> _protectedsecret;
            private readonly Lazy<byte[]> _nonce;
            private readonly Lazy<string> _token;

            public X509Certificate2 Certificate { get; private set; }
            public byte[] Nonce_R1 { get; set; }
            public byte[] Nonce_R2 { get { return (_nonce.Value); } }
            ////
            public byte[] Secret { get { return (_secret.Value); } }
            public byte[] ProtectedSecret { get { return _protectedsecret.Value; } }
            public byte[] Verifier { get { return ((Secret).ToSHA256()); } }
            public string AccessToken { get { return (_token.Value); } }
            ////

            public CUBE_AUTH Parent { get; private set; }

            public AuthenticationContext(CUBE_AUTH parent, X509Certificate2 certificate)
            {
                this.Parent = parent;
                this.Certificate = certificate;
                this._secret = new Lazy<byte[]>(this.ValidateSecret);
                this._protectedsecret = new Lazy<byte[]>(this.ValidateProtectedSecret);
                this._nonce = new Lazy<byte[]>(this.ValidateNonce);
                this._token = new Lazy<string>(this.ValidateToken);
            }
            ////
            private byte[] ValidateNonce()
            {
                // R2 is 16 random bytes from a cryptographic generator, created the first time
                // Secret is read.
                byte[] nonce = new byte[16];
                RandomNumberGenerator.Create().GetBytes(nonce);
                Parent.Trace(Parent.ShowVerbose, "M4286-04: WAS using R2 ...");
                return nonce;
            }
            ////
            private byte[] ValidateProtectedSecret()
            {
                byte[] encrypted_secret;
                using (RSA rsa = Certificate.GetRSAPublicKey())
                {
                    encrypted_secret = rsa.Encrypt(this.Secret, RSAEncryptionPadding.Pkcs1);
                }
                return (encrypted_secret);
            }
            ////
            private byte[] ValidateSecret()
            {
                // Secret combines the client's R1 with the server's R2 by Xor, so it depends on
                // both nonces.
                byte[] secret = (Nonce_R1.CloneBuffer());
                secret.Xor(Nonce_R2);
                return secret;
            }
            ////
            private string ValidateToken()
            {
                string token;
                // The access token is 16 random bytes written in base32 and does not depend on the
                // nonces or the secret.
                byte[] nonce = new byte[16];
                RandomNumberGenerator.Create().GetBytes(nonce);
                token = nonce.ToBase32();
                Parent.Trace(Parent.ShowVerbose, "M4286-08: WAS using new token.");
                return (token);
            }
        }
    }
}
