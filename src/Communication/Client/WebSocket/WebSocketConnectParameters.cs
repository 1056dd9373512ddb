using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Input for ClientWebSocket; the object is held, not copied, so later changes affect it.
    /// </summary>
    public class WebSocketConnectParameters
    {
        /// <summary>
        /// Intended as diagnostics hint.
        /// </summary>
        public string Location;

        /// <summary>
        /// Intended as diagnostics hint.
        /// </summary>
        public string UserName;

        /// <summary>
        /// Optional access token if one is known (or guessed).
        /// </summary>
        public string AccessToken;

        /// <summary>
        /// Optional factory supplying an access token when none is known.
        /// </summary>
        public Func<Task<string>> TokenFactory;

        /// <summary>
        /// A collection of certificates from which to choose a single certificate 
        /// that will be provided to the remote party of the secure connection.
        /// </summary>
        public X509Certificate2Collection Certificates;

        /// <summary>
        /// Callback function used to indicate whether a certificate returned 
        /// from the remote host is valid or not.
        /// </summary>
        public RemoteCertificateValidationCallback CertificateValidator;
    }
}
