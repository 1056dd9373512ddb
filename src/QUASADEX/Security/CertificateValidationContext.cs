/*
 * Gives certificate validation access to key store services and trust decisions. GetService sends
 * any key store service type to the store, returns this instance for types it implements, and
 * otherwise returns null. Both key checks send a qualify command, keyed by the key ID in base-32,
 * to the context's target and test whether any returned item is an IsNameOf.
 */
using System;
using System.Linq;

using Common;
using Security;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Platform;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Security;
using QUASADEX.StereoTypes.Trust;

using Security.Interfaces.Certificates;

namespace QUASADEX.Security
{
    public class CertificateValidationContext : IServiceProvider,  ICertificateNameTrustProvider, ICertificateRootTrustProvider
	{
		IExecutionContext _ec;
		IKeyStoreHandle _store;

		public CertificateValidationContext(IExecutionContext ec, IKeyStoreHandle store)
		{
			_ec = ec;
			_store = store;
		}

		public object GetService(Type stype)
		{
            if (typeof(global::Security.Interfaces.KeyStores.IKeyStoreService).IsAssignableFrom(stype))
			{
				return _store.GetService(stype);
			}
			else
			if (stype.IsAssignableFrom(GetType()))
			{
				return this;
			}
			else
			{
				return null;
			}
		}

        public bool IsTrustedName(ICertificate certificate, Key[] keychain)
        {
            // Only the first key in the chain is qualified; a null or empty chain throws
            // ArgumentNullException.
            if (keychain == null || keychain.Length < 1)
            {
                throw new ArgumentNullException(nameof(keychain));
            }

            var command = new PlatformSecurityKeyQualifyCommand() { KeyIdentifier = keychain[0].ID.ToBase32() };

            var intent = _ec.Target.ExecuteExtract<Intent[]>(command);

            var x = intent.OfType<IsNameOf>().Any();

            return x;
        }

        public bool IsValidRootKey(Key key)
        {
            var x = new PlatformSecurityKeyQualifyCommand() { KeyIdentifier = key.ID.ToBase32() };

            var results1 = _ec.Target.ExecuteExtract<StereoType[]>(x);

            return results1.OfType<IsNameOf>().Any();
        }

        public bool IsValidSelfSignedKey(Key key)
        {
            return true;
        }
	}
}
