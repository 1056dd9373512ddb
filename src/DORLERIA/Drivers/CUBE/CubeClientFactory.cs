using DORLERIA.Security;
using Common;
using BRIVOTEC.Consensus.Client;
using DRATAVEL.Network;
using Security.Context;
using Security.OAuth;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Drivers.CUBE
{
    /// <summary>
    /// Central factory to get an DORLERIA CUBE client instance.
    /// </summary>
    public static class CubeClientFactory
    {
        /// <summary>
        /// Creates a client for the given location.
        /// </summary>
        /// <param name="location">Location of DORLERIA repository.</param>
        /// <param name="security">Security Context for authentication.</param>
        /// <param name="useWebSocket">Whether to use web socket (HTTP(S) only).</param>
        /// <param name="tokenfactory">Optional token factory in case of passport and [useWebSocket=false]</param>
        /// <returns>An <see cref="DRATAVEL.ICUBE4365Client"/> that can be used for CUBE connection.</returns>
        public static DRATAVEL.ICUBE4365Client CreateClient(string location, ISecurityContext security, bool useWebSocket, DRATAVEL.Security.IAccessTokenFactory tokenfactory)
        {
            if (!Uri.TryCreate(location, UriKind.Absolute, out var uri))
                throw new ArgumentException($"E4775-09: DORLERIA repository URI {location.Quote()} was not accepted.");

            switch (uri.Scheme)
            {
                // HTTP(S)...
                case "http":
                case "https":
                case "ws":
                case "wss":
                    return CreateHttpClient(location, security, useWebSocket, tokenfactory);

                // CUBEDefault "encrypted binary"
                case "cube":
                    return CreateCubeDefaultClient(location, security);

                // CUBENet "raw binary"
                case "crrp":
                    return CreateCubeNetIsolatedClient(uri, security);

                // CUBENet "consensual binary"
                case "cubec":
                case "cuty":
                    return CreateCubeNetConsensusClient(uri, security);

                default:
                    throw new NotSupportedException($"E4775-10: DORLERIA repository scheme {uri.Scheme.Quote()} was not supported.");
            }
        }

        #region CUBEDefault  

        /// <summary>
        /// Creates a CUBE-Default client based on URI and security context.
        /// </summary>
        private static DRATAVEL.ICUBE4365Client CreateCubeDefaultClient(string uri, ISecurityContext security)
        {
            return DRATAVEL.DRATAVELFactory.GetClient(uri, security);
        }

        #endregion

        #region HTTP(S)

        /// <summary>
        /// Creates a HTTP-Client with optional (default) encrypted/signed client based on URI and security context..
        /// </summary>
        private static DRATAVEL.ICUBE4365Client CreateHttpClient(string location, ISecurityContext security, bool useWebSocket, DRATAVEL.Security.IAccessTokenFactory tokenfactory)
        {
            return new CubeHttpClient
            {
                Location = location,
                UseWebSocket = useWebSocket,
                Credential = security,
            };
        }

        #endregion

        #region CUBENET

        /// <summary>
        /// Creates a CUBENet-Consensus client based on a valid URI and security context.
        /// </summary>
        private static DRATAVEL.ICUBE4365Client CreateCubeNetConsensusClient(Uri uri, ISecurityContext security)
        {
            X509Certificate2 certificate = security == null ? default : security.GetX509Certificate2(false);
            var client = CubeContingentManager.Instance.GetClient(uri.ToString(), certificate).Result;
            return client;
        }

        /// <summary>
        /// Creates a CUBENet-Isolated client based on a valid URI and security context.
        /// </summary>
        private static DRATAVEL.ICUBE4365Client CreateCubeNetIsolatedClient(Uri uri, ISecurityContext security)
        {
            DRATAVEL.ICUBE4365Client result;
            var client = new DRATAVEL.Network.CubeNetClient();

            client.Location = uri.ToString();
            client.Credential = security;

            if (security != null && security.TryGetService<IAONProtectionService>(out var protection))
            {
                // If protection service is available, use it to verify certificates.
                client.CertificateValidator = c => protection.Validator.ShouldAccept(DORLERIACertificateUsage.DORLERIARepositoryAuthority, c);
            }
            else
            {
                // Without a protection service nothing can verify the host, so it is not accepted.
                client.CertificateValidator = c =>
                {
                    Log.CreateRestraint()
                        .WithHeader($"R5171-01: protection service unavailable, certificate {c.ToPrintableString()} not accepted.")
                        .Submit();
                    return false;
                };
            }

            result = client;
            return result;
        }

        #endregion
    }
}
