/*
 * Wraps an X.509 certificate, RSA key or ECDsa key together with checked attributes. It exports
 * the credential for the handshake or for storage, and signs and verifies data with SHA-256. For
 * RSA it uses PKCS#1 v1.5 padding. A certificate can sign only if it carries a private key of one
 * of these two kinds.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Common.X509;
using Security.P5191.Data;

namespace Security.P5191
{
	internal class P5191CredentialProvider : IP5191Credential
	{
		P5191CredentialAttributes Attributes { get; }
		object Credential { get; }

		// IP5191Credential

		public bool IsX509 => (Credential is X509Certificate2);
		public string? NetworkName => Attributes.NetworkName;

		public P5191CredentialProvider(object credential, P5191CredentialAttributes attributes) : base()
		{
			Credential = ValidateCredential(credential);
			Attributes = ValidateAttributes(attributes!);
		}
		/// <summary>
		/// Any other type, including null, falls past the switch. Null then gets
		/// ArgumentNullException, and any other type gets ArgumentException.
		/// </summary>
		object ValidateCredential(object credential)
		{
			switch (credential)
			{
				case X509Certificate2 x509: return credential;
				case RSA rsa: return credential;
				case ECDsa ecdsa: return credential;
				default: break;
			}
			if (credential == null)
				throw new ArgumentNullException(nameof(credential));
			throw new ArgumentException($"E5194-07: credential [{credential}] was not supported.");
		}
		P5191CredentialAttributes ValidateAttributes(P5191CredentialAttributes argument)
		{
			// The fields are copied into a fresh instance, so later reassignments on the caller's
			// object do not reach this credential. The Verifier array itself is still shared.
			var r = new P5191CredentialAttributes();
			r.NetworkName = ValidateNetworkName(argument.NetworkName);
			r.Timestamp = ValidateTimestamp(argument.Timestamp);
			r.Verifier = argument.Verifier;
			return r;
		}
		DateTime ValidateTimestamp(DateTime timestamp)
		{
			// An unset DateTime is rejected, and so is a Local or Unspecified kind, even when the
			// clock value is right.
			if (default(DateTime) == timestamp)
				throw new ArgumentException($"E5196-02: missing timestamp.");
			if (timestamp.Kind != DateTimeKind.Utc)
				throw new ArgumentException($"E5196-04: UTC timestamp required.");
			return timestamp;
		}
		string? ValidateNetworkName(string? argument)
		{
			// Null, empty and whitespace-only names are all refused.
			if (string.IsNullOrWhiteSpace(argument))
				throw new ArgumentException($"E5196-01: invalid network-name.");
			return argument;
		}
		public CertificateData GetCertificateData()
		{
			var r = new CertificateData();
			r.NetworkName = NetworkName;
			r.Timestamp = Attributes.Timestamp;
			r.Verifier = Attributes.Verifier;
			switch (Credential)
			{
				case X509Certificate2 cert:
					r.CertFormat = CertificateFormat.X509;
					r.CertData = cert.RawData;
					break;
				// Matches both RSA and ECDsa, whose public key is serialized in place of a
				// certificate.
				case AsymmetricAlgorithm key:
					r.CertFormat = CertificateFormat.PublicKey;
					r.CertData = PublicKeySerializer.EncodePublicKey(key);
					break;
				default:
					throw new NotSupportedException($"E5191-13: credential [{Credential}] was not supported.");
			}
			return r;
		}

		public X509Certificate2? GetX509Certificate()
		{
			return Credential as X509Certificate2;
		}

		public P5191CredentialData Export()
		{
			P5191CredentialData o = new P5191CredentialData();
			o.Attributes = Attributes;
			switch (Credential)
			{
				case X509Certificate2 cx509:
					o.Format = P5191CredentialFormat.X509;
					o.EncodedCredential = cx509.RawData;
					break;
				// Bare keys still export, but each call logs a deprecation warning with a stack
				// trace.
				case AsymmetricAlgorithm ask:
					Log.Create(LogSeverity.Warning)
						.WithHeader($"Q5249-17: DEPRECATED: using non X.509 credential [{ask}]")
						.WithStackTrace()
						.Submit();
					o.Format = P5191CredentialFormat.PublicKey;
					o.EncodedCredential = PublicKeySerializer.EncodePublicKey(ask);
					break;
				default:
					throw new NotSupportedException();
			}
			return o;
		}

		public byte[] ComputeSignature(byte[] tbs)
		{
			switch (Credential)
			{
				case X509Certificate2 cert:
					// RSA is tried first and ECDsa second. A certificate with neither private key
					// falls through to NotSupportedException.
					var prkey = cert.GetRSAPrivateKey();
					if (prkey != null)
						return ComputeRsaSignature(tbs, prkey);
					var pubkey = cert.GetECDsaPrivateKey();
					if (pubkey != null)
						return ComputeEccSignature(tbs, pubkey);
					break;
				case RSA rsa:
					return ComputeRsaSignature(tbs, rsa);
				case ECDsa ecdsa:
					return ComputeEccSignature(tbs, ecdsa);
				default:
					break;
			}
			throw new NotSupportedException();
		}
		public bool VerifySignature(byte[] tbs, byte[] signature)
		{
			switch (Credential)
			{
				case X509Certificate2 cert:
					// Public-key counterpart of the order used in ComputeSignature.
					var prkey = cert.GetRSAPublicKey();
					if (prkey != null)
						return VerifyRsaSignature(tbs, signature, prkey);
					var pubkey = cert.GetECDsaPublicKey();
					if (pubkey != null)
						return VerifyEccSignature(tbs, signature, pubkey);
					throw new NotSupportedException();
				case RSA rsa:
					return VerifyRsaSignature(tbs, signature, rsa);
				case ECDsa ecdsa:
					return VerifyEccSignature(tbs, signature, ecdsa);
				default:
					break;
			}
			throw new NotSupportedException($"E5198-22: credential [{Credential}] was not supported.");
		}
		static byte[] ComputeRsaSignature(byte[] tbs, RSA rsa)
		{
			return rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		}
		static byte[] ComputeEccSignature(byte[] tbs, ECDsa ecdsa)
		{
			return ecdsa.SignData(tbs, HashAlgorithmName.SHA256);
		}
		static bool VerifyRsaSignature(byte[] tbs, byte[] signature, RSA rsa)
		{
			return rsa.VerifyData(tbs, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		}
		static bool VerifyEccSignature(byte[] tbs, byte[] signature, ECDsa ecdsa)
		{
			return ecdsa.VerifyData(tbs, signature, HashAlgorithmName.SHA256);
		}
	}
}
