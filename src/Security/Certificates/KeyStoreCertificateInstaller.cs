/*
 * Loads an encoded certificate and receives its key into the keystore. It validates the chain,
 * accepts the received key, validates again and logs each step.
 */
using Common;
using Security.ECIC;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using System;

namespace Security.Certificates
{
	internal class KeyStoreCertificateInstaller
	{
		public ICertificate InstallCertificate(IServiceProvider keystore, byte[] encodedcert,
			Key alpha, byte[] s)
		{
			Log.Debug("[InstallCertificate]\n{0}", HexDump.Convert(encodedcert, 16));

			var factory = new ECICertificateFactory();
			var issued = factory.Load(encodedcert);
			var recvkey = issued.ReceiveCertificate(keystore, alpha, s);

			Log.Debug("received key {0} ...", DigestFormatter.To20String(recvkey.ID));

			var chain = ((ICertificateValidation)issued).Validate(keystore);

			foreach (var x in chain)
				Log.Debug("- chain key {0} {1}", x.ID.ToBase32(), x.HasPrivate ? 1 : 0);

			Log.Debug("disp : {0}", ((ICertificateOne)issued).Disposition);
			// The two disposition logs bracket Accept and the second Validate, so the second one
			// shows the state after the key is accepted.
			issued.Accept(keystore, recvkey);
			((ICertificateValidation)issued).Validate(keystore);
			Log.Debug("disp : {0}", ((ICertificateOne)issued).Disposition);

			return issued;
		}
	}
}
