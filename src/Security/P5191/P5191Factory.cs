/*
 * Creates handshake contexts and credentials. It also rebuilds a peer credential from certificate
 * data received during the handshake.
 */
using System;
using Common.X509;
using Security.P5191.Data;

namespace Security.P5191
{
	public static class P5191Factory
	{
		public static IP5191Context CreateContext(IP5191Credential credential, bool isresponder)
		{
			return new P5191Context(credential, isresponder);
		}
		public static IP5191Credential CreateCredential(object credential, P5191CredentialAttributes attributes)
		{
			IP5191Credential r = new P5191CredentialProvider(credential, attributes!);
			return r;
		}
		/// <summary>
		/// The rebuilt credential goes through CreateCredential, so peer data meets the same type
		/// and attribute checks as a local credential. Unknown formats are refused.
		/// </summary>
		internal static IP5191Credential ImportCredential(CertificateData cdata)
		{
			IP5191Credential r;
			var at = new P5191CredentialAttributes();
			at.NetworkName = cdata.NetworkName;
			at.Timestamp = cdata.Timestamp;
			at.Verifier = cdata.Verifier;
			switch (cdata.CertFormat)
			{
				case CertificateFormat.X509:
					r = CreateCredential(new System.Security.Cryptography.X509Certificates.X509Certificate2(cdata.CertData!), at);
					break;
				case CertificateFormat.PublicKey:
					r = CreateCredential(PublicKeySerializer.DecodePublicKey(cdata.CertData!), at);
					break;
				default:
					throw new NotSupportedException($"E5195-10: credential format {cdata.CertFormat} was not accepted.");
			}
			return r;
		}
	}
}
