/*
 * Removes from the certificate stores every certificate whose hash matches CertHashString and
 * counts the removals. The total is logged at Report severity, or at Error when nothing was
 * removed.
 */
#region -- using --

using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Common;

using DRATAVEL.Setup.Abstract;

#endregion

namespace DRATAVEL.Setup.Actions
{
    internal class CertificateStoreRemoval : CertStoreConfiguratorAction
    {
        public string CertHashString { get; set; }

        public int NumberOfCertificatesRemoved { get; private set; }

        /// <summary>
        /// Removal needs write access, while the base class opens stores read-only.
        /// </summary>
        protected override OpenFlags OpenFlags => OpenFlags.ReadWrite;

        protected override Task ExecuteOverride()
        {
            this.NumberOfCertificatesRemoved = 0;
            EnumerateStores();
            Trace(true, (0 < NumberOfCertificatesRemoved) ? LogSeverity.Report : LogSeverity.Error,
                "M5025-03: removed " + NumberOfCertificatesRemoved +
                " certificate(s) from certstores.");

            return Task.FromResult(0);
        }

        protected override void OnVisitCertificate(StoreLocation location,
            StoreName name, X509Store store, X509Certificate2 cert)
        {
            // Hashes compare case-insensitively, so upper- and lower-case hex strings both match;
            // a null CertHashString matches nothing.
            if( !cert.GetCertHashString().Equals( CertHashString, System.StringComparison.InvariantCultureIgnoreCase ) )
				return;

			Trace( true, $"M5025-03: removing {cert.Subject} ..." );
            store.Remove( cert );
            NumberOfCertificatesRemoved++;
        }
    }
}
