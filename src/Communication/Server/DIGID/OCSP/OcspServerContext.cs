/*
 * Answers an OCSP request using one certificate authority. Transact copies only the nonce
 * extension into a new OcspResponse and adds one entry per requested certificate, each holding the
 * authority's status lookup by issuer name hash, issuer key hash and serial number. The response
 * then builds and signs itself lazily when read, drawing on this context's Authority, StatusTTL
 * and Trace.
 */
using System;
using System.Data.SqlTypes;
using Common;
using Security.X509;
using Serialization.BER;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Common.Logging;

namespace Communication.Server.DIGID.OCSP
{
    internal class OcspServerContext
    {
        public IP4671CertificateAuthority Authority { get; private set; }
        /// <summary>
        /// Fixed at 8 hours; OcspResponse adds it to each entry's ThisUpdate to get nextUpdate.
        /// </summary>
        public TimeSpan StatusTTL { get { return TimeSpan.FromHours(8); } }

        public OcspServerContext(IP4671CertificateAuthority authority)
        {
            Authority = authority ?? throw new ArgumentNullException("authority");
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        bool Verbose { get { return ClassTrace.IsTraceEnabled(typeof(OcspServerContext)); } }

        /// <summary>
        /// Logs at debug level only while tracing is on for this type, with the name in the header
        /// padded to 30 characters.
        /// </summary>
        internal void Trace(string message, params object[] data)
        {
            if(Verbose)
                Log.Create(LogSeverity.Debug)
                    .WithHeader(string.Format("[{0,-30}] {1}", this, message))
                    .WithData(data)
                    .Submit();
        }

        public OcspResponse Transact(OcspRequest argument)
        {
            var contents = new OcspResponse(this, argument);
            foreach (var extension in argument.Extensions)
            {
                // Extensions are matched by the text of their dotted identifier; any other
                // identifier is skipped and not echoed.
                switch (extension.ID.ToString())
                {
                    case "1.3.6.1.5.5.7.48.1.2": // id-pkix-ocsp-nonce
                        contents.AddExtension(extension);
                        break;
                    default:
                        continue;
                }
            }
            // Entries keep the order of the request's certificate list, and each entry gets its
            // own ThisUpdate time when looked up.
            foreach (var request in argument.Requests)
            {
                var response = Transact(request);
                contents.AddResponse(response);
            }

            return contents;
        }

        private SingleResponse Transact(Request q)
        {
            var r = new SingleResponse();
            r.ThisUpdate = DateTime.UtcNow;
            r.Request = q;
            r.Status = Authority.CertificateStatus(new CertificateStatusParameters
            {
                IssuerNameHashSHA1 = q.IssuerNameHash,
                IssuerKeyHashSHA1 = q.IssuerKeyHash,
                SerialNumber = q.SerialNumber,
            });
            return r;
        }
    }
}
