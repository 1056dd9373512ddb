// STAND-IN for the framework's CertificateRequest (System.Core of .NET Framework 4.7.2 and later).
// Mono 6.8 has no such type in its System.Core, so the callers, built against the net48
// reference assemblies, fail with TypeLoadException. This replacement keeps the callers' names
// and members (the constructors for an RSA key, CertificateExtensions, PublicKey,
// CreateSelfSigned, Create with an issuer, CreateSigningRequest) and hands the building and
// signing of certificates and PKCS#10 requests to BouncyCastle.
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace System.Security.Cryptography.X509Certificates
{
	/// <summary>
	/// A certificate request for an RSA key: a subject, the extensions to carry, and the hash and
	/// padding of the signature. It gives a self-signed certificate with the private key, a
	/// certificate signed by an issuer holding its private key, or a DER PKCS#10 request.
	/// </summary>
	public sealed class CertificateRequest
	{
		private readonly RSA _key;
		private readonly HashAlgorithmName _hash;
		private readonly RSASignaturePadding _padding;

		public X500DistinguishedName SubjectName { get; }

		public Collection<X509Extension> CertificateExtensions { get; } = new Collection<X509Extension>();

		/// <summary>The subject public key: rsaEncryption with NULL parameters and the PKCS#1 RSAPublicKey.</summary>
		public PublicKey PublicKey { get; }

		public CertificateRequest(string subjectName, RSA key, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
			: this(new X500DistinguishedName(subjectName), key, hashAlgorithm, padding)
		{
		}

		public CertificateRequest(X500DistinguishedName subjectName, RSA key, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
		{
			SubjectName = subjectName ?? throw new ArgumentNullException(nameof(subjectName));
			_key = key ?? throw new ArgumentNullException(nameof(key));
			_hash = hashAlgorithm;
			_padding = padding ?? throw new ArgumentNullException(nameof(padding));

			var p = DotNetUtilities.GetRsaPublicKey(key.ExportParameters(false));
			var encoded = new RsaPublicKeyStructure(p.Modulus, p.Exponent).GetDerEncoded();
			PublicKey = new PublicKey(new Oid("1.2.840.113549.1.1.1"), new AsnEncodedData(DerNull.Instance.GetDerEncoded()), new AsnEncodedData(encoded));
		}

		/// <summary>Signs the certificate with the request's own key and attaches that key.</summary>
		public X509Certificate2 CreateSelfSigned(DateTimeOffset notBefore, DateTimeOffset notAfter)
		{
			var serial = new byte[8];
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(serial);

			var raw = Generate(SubjectName, _key, notBefore, notAfter, serial);
			using (var cert = new X509Certificate2(raw))
				return cert.CopyWithPrivateKey(_key);
		}

		/// <summary>Signs the certificate with the issuer's RSA private key; the result has no private key.</summary>
		public X509Certificate2 Create(X509Certificate2 issuerCertificate, DateTimeOffset notBefore, DateTimeOffset notAfter, byte[] serialNumber)
		{
			var issuerkey = issuerCertificate.GetRSAPrivateKey()
				?? throw new ArgumentException("The issuer certificate has no RSA private key.", nameof(issuerCertificate));

			return new X509Certificate2(Generate(issuerCertificate.SubjectName, issuerkey, notBefore, notAfter, serialNumber));
		}

		/// <summary>The DER PKCS#10 request, signed with the request's key; the extensions go in an extensionRequest attribute.</summary>
		public byte[] CreateSigningRequest()
		{
			Asn1Set attributes = new DerSet();
			if (0 < CertificateExtensions.Count)
			{
				var extensions = new X509Extensions(CertificateExtensions.ToDictionary(
					e => new DerObjectIdentifier(e.Oid.Value),
					e => new Org.BouncyCastle.Asn1.X509.X509Extension(e.Critical, new DerOctetString(e.RawData))));
				attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions)));
			}

			var request = new Pkcs10CertificationRequest(SignatureFactory(_key), ToName(SubjectName), DotNetUtilities.GetRsaPublicKey(_key), attributes);
			return request.GetDerEncoded();
		}

		private byte[] Generate(X500DistinguishedName issuer, RSA signer, DateTimeOffset notBefore, DateTimeOffset notAfter, byte[] serial)
		{
			var generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(new BigInteger(1, serial));
			generator.SetIssuerDN(ToName(issuer));
			generator.SetSubjectDN(ToName(SubjectName));
			generator.SetNotBefore(notBefore.UtcDateTime);
			generator.SetNotAfter(notAfter.UtcDateTime);
			generator.SetPublicKey(DotNetUtilities.GetRsaPublicKey(_key));

			foreach (var extension in CertificateExtensions)
				generator.AddExtension(extension.Oid.Value, extension.Critical, Asn1Object.FromByteArray(extension.RawData));

			return generator.Generate(SignatureFactory(signer)).GetEncoded();
		}

		private ISignatureFactory SignatureFactory(RSA signer)
		{
			var algorithm = _hash.Name + (_padding == RSASignaturePadding.Pss ? "WITHRSAANDMGF1" : "WITHRSA");
			return new Asn1SignatureFactory(algorithm, DotNetUtilities.GetRsaKeyPair(signer).Private);
		}

		private static X509Name ToName(X500DistinguishedName name) => X509Name.GetInstance(Asn1Object.FromByteArray(name.RawData));
	}
}
