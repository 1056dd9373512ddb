/*
 * Binds a principal to one keystore and a certificate from it, and reads the names, key ID and
 * self-signed state from that certificate. Initialize must follow construction: it analyzes trust,
 * then loads or imports the key, then completes the names. An update from a higher-priority
 * keystore kind replaces both keystore and certificate under Lock. Detach clears all three fields.
 */
using System;
using QUASADEX.Identity;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Comparers;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Converter;
using Common;
using Common.Tokenization;
using Security;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Security
{
    /// <summary>
    /// Represents a principal (a user or a machine).
    /// </summary>
    public class KeyStorePrincipalHandle : PrincipalHandle, IKeyStorePrincipalHandle
    {
        private IKeyStoreHandle _keystore;

        private ICertificate _certificate;

        /// <summary>
        /// Stays null until RefreshKey runs, so HasPrivateKey reports false before Initialize.
        /// </summary>
        private Key _key;

        /// <summary>
        /// Returns null, like KeyID, and IsSelfSigned returns false, once Detach has cleared the
        /// certificate.
        /// </summary>
        public override string PrimaryName => _certificate?.UPN;

        public override string KeyID => _certificate?.KeyID;

        public override bool HasPrivateKey => _key?.HasPrivate ?? false;

        public sealed override ICertificate Certificate => _certificate;

        public override IKeyStoreHandle KeyStore => _keystore;

        public override bool IsSelfSigned => _certificate?.IsSelfSigned ?? false;

        public KeyStorePrincipalHandle(IExecutionTarget et, IKeyStoreHandle keystore, ICertificate certificate)
            : base(et)
        {
            _keystore = keystore ?? throw new ArgumentNullException();

            _certificate = certificate ?? throw new ArgumentNullException();

            TraceReferences("ctor [" + keystore + "]:");

            // Registers a dependency on the keystore given here, which Detach removes again.
            AddDependOn(KeyStore);
        }

        /// <summary>
        /// Initialize principal handle - uses trust configuration and loads principal key (private) from key-store
        /// </summary>
        public void Initialize()
        {
            AnalyzeCertificateTrust();

            // Relies on the certificate and keystore set by the constructor, and runs before
            // CompleteNames.
            RefreshKey();

            CompleteNames();
        }

        /// <summary>
        /// Installs the specified certificate into new keystore.
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="argument"></param>
        /// <returns></returns>
        public override IPrincipalHandle LoadCertificate(IExecutionContext ec, ICertificate argument)
        {
            // Registers the certificate through IdentityRegisterCommand on the context's target.
            // The result is whatever handle that command yields, not this instance.
            return ec.Target.ExecuteExtract<IPrincipalHandle>(new IdentityRegisterCommand() { Argument = argument });
        }

        public override IIdentityReference GetIdentityReference(PrincipalReferenceKind kind = PrincipalReferenceKind.Default)
        {
            return new Identity.IdentityReferenceFactory().WithReferenceKind(kind).CreateIdentityReference(this);
        }

        public override Key GetKey() => Certificate.GetPublicKey();

        public override byte[] GetEncodedCertificate() => _certificate.GetBytes();

        public override object GetService(Type type)
        {
            if (type.IsAssignableFrom(GetType()))
            {
                return this;
            }

            return base.GetService(type);
        }

        protected override void EffectuateUpdateCertificate(IKeyStoreHandle ks, ICertificate cert)
        {
            // Updates from temporary keystores are ignored entirely, including the base-class
            // handling.
            if (ks.Locator.Kind is TemporaryKeyStoreSpecifier)
            {
				// do not validate temporary key-stores...
            }
            else
            {
                using (var dc = new DisposalContext(true))
                {
					lock (Lock)
                    {
						// The current keystore is replaced only when the comparer ranks the new
						// kind higher. Otherwise nothing local changes, but the base class still
						// receives the update. A replaced keystore goes to the disposal context,
						// whose scope closes after the lock is released.
						if (KeyStoreQualifierComparer.IsPriorityHigher(ks.Locator.Kind, _keystore.Locator.Kind))
                        {
                            dc.AddDisposal(_keystore);

                            _keystore = ks;

                            _certificate = cert;
                        }
                    }
                }

                base.EffectuateUpdateCertificate(ks, cert);
            }
        }

        private void Detach()
        {
            // The keystore is read into a local so that its dependency can still be removed after
            // the field is cleared.
            lock (Lock)
            {
                _certificate = null;

                _key = null;

                var ks = _keystore;

                if (ks != null)
                {
                    _keystore = null;

                    RemoveDependOn(ks);
                }
            }
        }

        protected override void RefreshKey()
        {
            // Captured before _key is replaced, so that a change from no private key to a private
            // key can be detected below.
            var private_present = HasPrivateKey;

            var pk = _certificate.GetPublicKey();

			var ks = _keystore.GetService<IKeyStoreLoad>();

            // Looks the key up by the certificate's public key ID; when the store has none, the
            // public key is imported instead.
            _key = ks.Open(pk.ID);

            if (_key == null)
            {
                _key = ks.Import(pk);
            }

            // SetPrivateKeyPresent runs only on that change. A refresh that finds the private key
            // already present does nothing more.
            if (_key.HasPrivate && !private_present)
            {
                if (ClassTrace.IsTraceEnabled(typeof(IdentityPrivateKeyTraceFlag)))
                {
                    Log.CreateDebug().WithEventCode(this, nameof(RefreshKey)).WithHeader("principal {0} private key {1} obtained."
                        , Name, KeyID.To20String()).Submit();
                }

                SetPrivateKeyPresent();
            }
        }
    }
}
