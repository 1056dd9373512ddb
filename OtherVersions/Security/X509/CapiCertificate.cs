using Common;
using Serialization.BER;
using Security.Cryptography.X509Certificates;
using Security.Exceptions;
using Security.Methods;
using Security.Methods.Asymmetric;
using Security.Methods.Symmetric;
using Security.X500;
using Security.X509.Extensions;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MethodRSA = Security.Methods.Asymmetric.RSAPrivateKeyMethod;
namespace Security.X509
{
	/// <summary>
	/// CAPI certificate object holding a certificate and metadata persisted in the central key store.
	/// </summary>
	internal class CapiCertificate : X50XCertificate
	{
		/// <summary>
		/// SHA-256 of the DER certificate bytes, used as the certificate ID.
		/// </summary>
		readonly byte[] _certid;
		readonly X509Certificate2 _cert;
		bool _iselfsigned;
		string _name;
		public override object Algorithm => GetAlgorithm();
		public override string Name => _name;
		public override byte[] CertificateID => _certid;
		public override AsymmetricAlgorithm PrivateKey => _cert.PrivateKey;
		public override X509Certificate2 Native => _cert;
		public override string CertHashString { get => _cert.GetCertHashString(); }
		/// <summary>
		/// Always reports valid. No validation is done here.
		/// </summary>
		public override bool IsValid => true;
		public override bool IsSelfSigned => _iselfsigned;
		public CapiCertificate(X509Certificate2 cert)
		{
			byte[] rawdata = cert.RawData;
			_cert = cert;
			_certid = rawdata.ToSHA256();
			Initialize(rawdata);
		}
		public CapiCertificate(byte[] rawdata)
		{
			_cert = new X509Certificate2(rawdata);
			_certid = rawdata.ToSHA256();
			Initialize(rawdata);
		}
		public CapiCertificate(byte[] rawdata, string password)
		{
			// The bytes passed in may be a password-protected container, so the ID and parsing
			// use the DER bytes of the loaded certificate.
			_cert = new X509Certificate2(rawdata, password);
			_certid = _cert.RawData.ToSHA256();
			Initialize(_cert.RawData);
		}
		void Trace(string format, params object[] args)
		{
			Log.Debug($"[CapiCertificate] {format}", args);
		}
		public override void SetPrivateKey(AsymmetricAlgorithm alg)
		{
			_cert.PrivateKey = alg;
		}
		void Initialize(byte[] rawdata)
		{
			byte[] subject;
			Subject = new DistinguishedName(subject = _cert.SubjectName.RawData);
			byte[] issuer;
			Issuer = new DistinguishedName(issuer = _cert.IssuerName.RawData);
			// The certificate counts as self-signed when the raw subject and issuer names are
			// byte-identical. The signature is not checked.
			_iselfsigned = ByteArrayComparer.CompareS(subject, issuer) == 0;
			BERNode r = BERNode.Parse(rawdata);
			BERNode s = r.Nodes[0];
			// The code looks for at least six elements in TBSCertificate. Without the optional
			// version field [0] (a v1 certificate has exactly six), the public key info is at
			// index 5; otherwise it is at index 6.
			if (s.Nodes.Count < 6)
			{
				throw new CertificateFormatException("E2553-01: CAPI missing [PublicKeyInfo] in X.509 certificate data.");
			}
			KeyInfo = PublicKeyInfo.Load(s.Nodes[s.Nodes.Count == 6 ? 5 : 6]);
			SerialNumber = _cert.GetSerialNumber();
			_name = Converters.DistinguishedNameConverter.ConvertToPrincipalName(Subject);
			X509ExtensionEnumerator xiter = _cert.Extensions.GetEnumerator();
			while (xiter.MoveNext())
			{
				X509Extension xe = xiter.Current;
				ObjectIdentifier oid = ObjectIdentifier.Parse(xe.Oid.Value);
				ExtensionBase e = ExtensionFactory.Load(oid, xe.Critical, xe.RawData);
				// DisplayName is set before the null check, so an extension type that maps to an
				// incompatible type throws NullReferenceException here.
				e.DisplayName = xe.Oid.FriendlyName;
				if (e != null)
				{
					Extensions.Add(e);
				}
				else
				{
					Log.Warning("W2553-02: CAPI certificate extension {0} not processed.", xe.Oid.FriendlyName.Quote());
				}
			}
		}
		object GetAlgorithm()
		{
			return KeyInfo.GetType();
		}
	}
}
