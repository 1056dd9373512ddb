/*
 * Provides a process-wide singleton that lazily opens the device's key store, sets the device name
 * and creates a self-signed ECIC credential for the device. The static DeviceCertificate and
 * DeviceName properties go through Instance, so the first read starts the chain: the key store
 * from the configured label and directory, then the name, then a certificate built from a key in
 * that store. OpenCredential caches one ECICSecurityCredential per qualified principal name, and
 * all of them share the same key store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DORLERIA.Configuration;
using Common;
using Security;
using Security.Configuration;
using Security.Context;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.KeyStores;

namespace DORLERIA.Security
{
    /// <summary>
    /// Wraps all security operations needed by the device.
    /// </summary>
    public class DeviceCertificateManager
    {
        public static DeviceCertificateManager Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// Global access to the device's own self-signed certificate.
        /// </summary>
        public static ISecurityContext DeviceCertificate
        {
            get { return Instance._devicecertificate.Value; }
        }

        /// <summary>
        /// Retrieves the short name of the device.
        /// </summary>
        public static string DeviceName
        {
            get { return Instance._devicename.Value; }
        }

        public DeviceCertificateManager()
        {
            // Lazy with a factory defaults to thread-safe execution, so each factory runs at most
            // once even when first accesses race.
            _ksm = new Lazy<IKeyStore>(ValidateKeyStore);
            _devicecertificate = new Lazy<ISecurityContext>(ValidateDeviceCertificate);
            _devicename = new Lazy<string>(ValidateDeviceName);
            _credentials = new Dictionary<string, ECICSecurityCredential>();
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Evaluated on every Trace call, so trace settings changed at run time take effect at
        /// once.
        /// </summary>
        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(DeviceCertificateManager));

        /// <summary>
        /// Because of the Conditional attribute, calls are removed from non-DEBUG builds, including
        /// the string concatenation in their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        private void Trace(string message)
        {
            if (Verbose)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        private IKeyStore ValidateKeyStore()
        {
            var sp = new KeyStoreParameters(new DefaultLocalFileKeyStoreConfiguration());

            sp.Label = DORLERIAConfiguration.DeviceCertificateKeyStoreName;
            sp.Path = SecurityDirectory;

            var ksm = new KeyStoreFactory().CreateKeyStore(sp);

            // Reading sp.Path afterwards reports the directory actually used, which is the
            // configured device certificate directory.
            Trace("M4649-02: using key store [" + ksm + "] at " + sp.Path.Quote() + ".");
            return ksm;
        }

        private IKeyStore KeyStore
        {
            get { return _ksm.Value; }
        }

        private ISecurityContext ValidateDeviceCertificate()
        {
            // The cast throws InvalidCastException if the store created by the factory does not
            // implement IKeyStoreSecret.
            var ock = ((IKeyStoreSecret)KeyStore).CreateStatic("dorleria:certificate:device-key");
            // DeviceName is the static property, so it reads the singleton's name even when this
            // manager was constructed separately.
            var cert = (IECICertificate)CertificateFactory.CreateSelfSignedECICertificate((IServiceProvider)KeyStore, ock, DeviceName);
            ISecurityContext cred = new ECICSecurityCredential(KeyStore, cert);

            Trace("M4649-04: using credential [" + cred + "].");
            return cred;
        }

        private string SecurityDirectory
        {
            get { return DORLERIAConfiguration.DeviceCertificateDirectory; }
        }

        private string ValidateDeviceName()
        {
            // Falls back to the configured default only when MachineName is null.
            var name = Environment.MachineName ?? DORLERIAConfiguration.DeviceCertificateNameDefault;

            Trace("M4649-03: using devicename " + name.Quote() + ".");
            return name;
        }

        /// <summary>
        /// Opens a security credential.
        /// </summary>
        public ECICSecurityCredential OpenCredential(ISecurityPrincipal principal)
        {
            // The qualified name is the cache key, so principals with equal names share one
            // credential.
            var name = principal.GetQualifiedName();

            ECICSecurityCredential credential;

            // The cast runs before the lock and throws if the principal's certificate is not an
            // IECICertificate.
            var certificate = (IECICertificate)principal.Certificate;

            // The lock makes the lookup and insert atomic, so concurrent callers with the same
            // name get the same instance. A cached entry keeps the certificate from its first
            // call, even if a later principal with that name carries a different one.
            lock (_credentials)
                if (!_credentials.TryGetValue(name, out credential))
                {
                    credential = new ECICSecurityCredential(KeyStore, certificate);
                    _credentials.Add(name, credential);
                }

            return credential;
        }

        readonly Lazy<ISecurityContext> _devicecertificate;
        readonly Lazy<string> _devicename;
        readonly Lazy<IKeyStore> _ksm;

        readonly Dictionary<string, ECICSecurityCredential> _credentials;

        /// <summary>
        /// Static Lazy singleton, created on the first read of Instance or of either static
        /// property.
        /// </summary>
        readonly static Lazy<DeviceCertificateManager> _instance = new Lazy<DeviceCertificateManager>(() => new DeviceCertificateManager());
    }
}
