/*
 * Builds a self-signed certificate inside a key store and registers it as a trusted identity.
 * Execute turns the command's key-store argument into a handle, has the store's secret service
 * create a static key, and builds the certificate over that key and the primary name. It then runs
 * an identity-register command on the target and attaches explicit trust to the principal that
 * command yields. WithNode must be called before Execute.
 */
using Common;
using QUASADEX;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using QUASADEX.Trust.Statements;
using QUASADEX.StereoTypes.Trust;
using Security;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Security.Operations
{
	internal class KeyStoreCreateSelfSignedCertificateOperation : KeyStoreOperation
	{
		private KeyStoreCreateSelfSignedCertificateCommand _node;

		public KeyStoreCreateSelfSignedCertificateOperation(IExecutionContext ec, OperationJournalWriter journal = null)
				: base(ec, journal) { return; }

		public KeyStoreCreateSelfSignedCertificateOperation WithNode(KeyStoreCreateSelfSignedCertificateCommand node)
		{
			_node = node;
			return this;
		}

		public IPrincipalHandle Execute()
		{
			IKeyStoreHandle keystore;
			ICertificate certificate;
			QUASADEX.Commands.Identity.IdentityRegisterCommand identitycommand;
			IPrincipalHandle result;

			// convert argument to key-store handle
			keystore = SecurityConverter.ConvertToKeyStoreHandle(EC, _node.KeyStore);
			certificate = CreateSelfSignedCertificate(keystore, _node.PrimaryName, _node.KeyLabel);

			// create idendity  
			identitycommand = new QUASADEX.Commands.Identity.IdentityRegisterCommand()
			{
					KeyStore = keystore, Argument = certificate
			};

			// invoke command to register identity
			Target.ExecuteExtract(out result, identitycommand);
			// Trust is set only after registration, because the principal handle exists only once
			// the register command has run.
			result.SetTrust(new ExplicitTrustStatement(new ExplicitKeyLoading(), null, null,
					EvidenceFactory.Create(certificate, new GlobalTrustScope())));

			return result;
		}

		private ICertificate CreateSelfSignedCertificate(IKeyStoreHandle keystore, string upn, string keylabel)
		{
			Key key;
			IKeyStoreSecret keysecret = keystore.GetService<IKeyStoreSecret>();
			// A null key label falls back to the primary name, so the new key is then labelled
			// with that name.
			key = keysecret.CreateStatic(keylabel??upn);
			ICertificate result = CertificateFactory.CreateSelfSignedECICertificate(keystore, key, upn);
			return result;
		}
	}
}
