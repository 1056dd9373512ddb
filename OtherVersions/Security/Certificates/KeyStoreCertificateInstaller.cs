/*
 * Installs an encoded certificate into a key store. It decodes the certificate, lets the template
 * receive its key using alpha and s, and validates the chain, logging each chain key. It then
 * accepts the key, validates again, and returns the template. Disposition is logged before and
 * after acceptance.
 */
using System;
using System.Security.Cryptography;
using Common;
using Security.Extensions;
using Security.Interfaces.Certificates;
using Security.ECIC;
using Security.KeyStores.File;

namespace Security.Certificates
{
	internal class KeyStoreCertificateInstaller
	{
		public ICertificate InstallCertificate(IServiceProvider keystore, byte[] encodedcert, Key alpha, byte[] s)
		{
			Log.Debug("[InstallCertificate]\n{0}", HexDump.Convert(encodedcert, 16));
			IECICertificateTemplate iECICertificateTemplate = new ECICertificateFactory().Load(encodedcert);
			Key key = iECICertificateTemplate.ReceiveCertificate(keystore, alpha, s);
			Log.Debug("received key {0} ...", DigestFormatter.To20String(key.ID));
			// The first validation only serves the debug listing of chain keys here.
			Key[] chainKeys = iECICertificateTemplate.Validate(keystore);
			foreach (Key key2 in chainKeys)
			{
				Log.Debug("- chain key {0} {1}", key2.ID.ToBase32(), key2.HasPrivate ? 1 : 0);
			}
			Log.Debug("disp : {0}", iECICertificateTemplate.Disposition);
			iECICertificateTemplate.Accept(keystore, key);
			iECICertificateTemplate.Validate(keystore);
			Log.Debug("disp : {0}", iECICertificateTemplate.Disposition);
			return iECICertificateTemplate;
		}
	}
}
