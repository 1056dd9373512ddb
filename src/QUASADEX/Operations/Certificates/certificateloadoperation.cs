using System;

using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Serialization;
using QUASADEX.Security;

using Common;

using Security;

namespace QUASADEX.Operations.Certificates
{
    /// <summary>
    /// the operation to load a certificate file.
    /// </summary>
    internal class CertificateLoadOperation : StandardOperation
    {
        private Lazy<IKeyStoreHandle> _keystore;
        private Lazy<ICertificate> _certificate;

        /// <summary>
        /// gets the certificate.
        /// </summary>
        protected ICertificate Certificate { get { return _certificate.Value; } }

        /// <summary>
        /// gets the key store.
        /// </summary>
        protected IKeyStoreHandle KeyStore { get { return _keystore.Value; } }

        /// <summary>
        /// gets the manager for the current command.
        /// </summary>
        protected IIdentityManager Manager { get; private set; }

        /// <summary>
        /// gets the current node.
        /// </summary>
        protected CertificateLoadCommand Node { get; private set; }

        /// <summary>
        /// constructs the security facility.
        /// </summary>
        /// <param name="ec">the execution context.</param>
        public CertificateLoadOperation(IExecutionContext ec) : base(ec)
        {
            // Both values are resolved lazily, so WithNode must be called before Execute; Lazy
            // caches the first result, so a later WithNode does not change a value that was
            // already read.
            _keystore = new Lazy<IKeyStoreHandle>(ValidateKeyStore);
            _certificate = new Lazy<ICertificate>(ValidateCertificate);
        }

        /// <summary>
        /// sets the manager.
        /// </summary>
        /// <param name="manager">the manager.</param>
        /// <returns>the operation.</returns>
        public CertificateLoadOperation WithManager(IIdentityManager manager)
        {
            Manager = manager;
            return this;
        }

        /// <summary>
        /// sets the current node.
        /// </summary>
        /// <param name="node">the node.</param>
        /// <returns>the operation.</returns>
        public CertificateLoadOperation WithNode(CertificateLoadCommand node)
        {
            Node = node;
            return this;
        }

        /// <summary>
        /// validates the certificate.
        /// </summary>
        /// <returns>the security principal.</returns>
        private ICertificate ValidateCertificate()
        {
            return new ECICertificateDecoder().DecodeCertificate(EC, Node.Certificate);
        }

        /// <summary>
        /// validates the key store.
        /// </summary>
        /// <returns>the key store.</returns>
        private IKeyStoreHandle ValidateKeyStore()
        {
            IKeyStoreHandle keystore = null;
            // A node without a key store gives a null handle, which is passed on to Register
            // unchanged.
            if (Node.KeyStore != null)
            {
                keystore = SecurityConverter.ConvertToKeyStoreHandle(EC, Node.KeyStore);
            }
            return keystore;
        }

        /// <summary>
        /// performs the certificate load.
        /// </summary>
        /// <returns>the principal.</returns>
        public IPrincipalHandle Execute()
        {
            IPrincipalHandle handle;
            try
            {
                // Manager must have been set through WithManager first.
                handle = Manager.Register(EC, KeyStore, Certificate);
                if (handle == null)
                {
                    // A null handle is turned into an argument error naming the certificate, so a
                    // failed registration is never exported.
                    throw new ArgumentException("E2129-01: failed to create a principal from the given certificate [" + Certificate + "].");
                }
                // The handle is exported only after Register succeeds and returned a non null
                // handle.
                EC.ExportHandle(handle);
            }
            catch (Exception)
            {
                throw;
            }
            return handle;
        }
    }
}
