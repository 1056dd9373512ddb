using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Serialization.BER;
using Security.Converters;
using Security.Exceptions;
using Security.Interfaces.Certificates;
using Security.X500;
using Security.X509.Extensions;

namespace Security.X509
{
	/// <summary>
	/// A thin wrapper of the .NET X509Certificate2 class which implements the ICertificate interface.
	/// </summary>
	internal class CapiCertificate : X50XCertificate
	{
		private readonly byte[] _certid;
		private readonly X509Certificate2 _cert;
		private bool _iselfsigned;
		private string _name;

		public override object Algorithm {
			get {
				return GetAlgorithm();
			}
		}

		public override string Name {
			get {
				return _name;
			}
		}
		public override byte[] CertificateID {
			get {
				return _certid;
			}
		}

		public override AsymmetricAlgorithm PrivateKey {
			get {
				return _cert.PrivateKey;
			}
		}

		public override X509Certificate2 Native {
			get {
				return _cert;
			}
		}

		public override string CertHashString {
			get {
				return _cert.GetCertHashString();
			}
		}

		public override bool IsValid {
			get {
				// the certificate is reported valid when it loads
				return true;
			}
		}

		public override bool IsSelfSigned {
			get {
				return _iselfsigned;
			}
		}

		public CapiCertificate(X509Certificate2 cert) {
			byte[] data = cert.RawData;
			_cert = cert;
			_certid = data.ToSHA256();
			Initialize(data);
		}
		public CapiCertificate(byte[] rawdata)
		{
			// create the certificate
			_cert = new X509Certificate2(rawdata);
			_certid = rawdata.ToSHA256();
			Initialize(rawdata);
		}

		public CapiCertificate(byte[] rawdata, string password)
		{
			// create the certificate; the bytes may be a password-protected container, so the ID
			// and parsing use the DER bytes of the loaded certificate
			_cert = new X509Certificate2(rawdata, password);
			_certid = _cert.RawData.ToSHA256();
			Initialize(_cert.RawData);
		}

		private void Trace(string format, params object[] args)
		{
			Log.Debug("[CapiCertificate] " + format, args);
		}

		public override void SetPrivateKey(AsymmetricAlgorithm alg)
		{
			// write it into the native format
			_cert.PrivateKey = alg;
		}

		private void Initialize(byte[] rawdata)
		{
			byte[] subj;
			Subject = new DistinguishedName(subj = _cert.SubjectName.RawData);

			byte[] issu;
			Issuer = new DistinguishedName(issu = _cert.IssuerName.RawData);

			_iselfsigned = ByteArrayComparer.CompareS(subj, issu) == 0;

			BERNode root = BERNode.Parse(rawdata);
			BERNode inner = root.Nodes[0];

			// a v1 certificate has no optional version field [0], so it has six elements and the
			// public key info is at index 5; otherwise it is at index 6
			if (inner.Nodes.Count < 6) {
				throw new CertificateFormatException("E2553-01: CAPI missing [PublicKeyInfo] in X.509 certificate data.");
			}

			KeyInfo = PublicKeyInfo.Load(inner.Nodes[inner.Nodes.Count == 6 ? 5 : 6]);
			SerialNumber = _cert.GetSerialNumber();

			// set the principal name
			_name = DistinguishedNameConverter.ConvertToPrincipalName(Subject);

			// we have the extensions on our hands, and they're different.
			X509ExtensionEnumerator xee = _cert.Extensions.GetEnumerator();

			while (xee.MoveNext()) {
				X509Extension ext = xee.Current;
				var appOID = ObjectIdentifier.Parse(ext.Oid.Value);

				var appext = ExtensionFactory.Load(appOID, ext.Critical, ext.RawData);

				if (appext != null) {
					appext.DisplayName = ext.Oid.FriendlyName;
					Extensions.Add(appext);
				}

				else {
					Log.Warning("W2553-02: CAPI certificate extension {0} not processed.", ext.Oid.FriendlyName.Quote());
					continue;
				}
			}
		}

		private object GetAlgorithm()
		{
			return this.KeyInfo.GetType();
		}
	}
}
