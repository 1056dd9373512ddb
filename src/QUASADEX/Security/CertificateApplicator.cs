/*
 * Installs an encoded certificate into a key store. The certificate is parsed by a certificate
 * factory, then received and accepted against the store. It is then loaded by a command run on the
 * store's target, which yields the principal. The certificate bytes are then saved as an attribute
 * of the key that the receive step returned, and a debug line is logged when the trace flag is on.
 */
using System.Linq;

using Common;
using Security;

using QUASADEX;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

namespace QUASADEX.Security
{
	public class CertificateApplicator
	{
		/// <summary>
		/// Checked on each access, so switching the trace flag on or off affects the next install.
		/// </summary>
		protected bool Verbose
		{
			get
			{
				return Common.ClassTrace.IsTraceEnabled(typeof(QUASADEX.Diagnostics.CertificateApplicatorTraceFlag));
			}
		}

		public ISecurityPrincipal InstallCertificate(IKeyStoreHandle keystore, byte[] encodedcert, Key alpha, byte[] s)
		{
			// load the certificate from the encoded bits..
			//
			global::Security.ECIC.ECICertificateFactory ctf = new global::Security.ECIC.ECICertificateFactory();

			global::Security.Interfaces.Certificates.IECICertificateTemplate cert = ctf.Load(encodedcert);

			// recieve the handoff..
			//
			Key beta = cert.ReceiveCertificate(keystore, alpha, s);
			cert.Validate(keystore);

			// we have recevied it and accepted it...
			//
            cert.Accept(keystore, beta);
            cert.Validate(keystore);

			// instruct the server to update it's cache..
			//
			CertificateLoadCommand cmd = new CertificateLoadCommand();
			cmd.Certificate = cert;
			cmd.KeyStore = keystore;

			var principal = keystore.Target.ExecuteExtract<ISecurityPrincipal>(cmd, null);

			// The encoded certificate is stored under beta, the same key the accept step used, so
			// the store attribute matches what the target loaded.
			keystore.GetService<global::Security.Interfaces.KeyStores.IKeyStoreAttributes>().SetKeyAttribute(
				beta, global::Security.Interfaces.KeyStores.KeyAttribute.Certificate, cert.GetBytes());

			if (Verbose)
			{
				// encountered when loading a credential into a keystore...
				//
                Log.CreateDebug().WithHeader("{0}", "M2269-21: principal " + principal.Name.Quote() + " certificate " + principal.KeyID.To20String() + " installed in store " + keystore.ID.ToString() + " [" + keystore.Implementation.Name + "].").Submit();
			}

			return principal;
		}
	}
}
