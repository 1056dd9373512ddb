/*
 * Extension methods that pull identity and storage data out of X.509 certificates and security
 * contexts: repository locations from a custom extension, a user name from the subject alternative
 * names or the subject name, subject key identifiers, authority information access URLs, and a CA
 * or end-entity verdict. Several helpers parse the raw DER through BERNode and index fixed
 * positions in the certificate structure. The security-context overloads pass the context's
 * certificate to the certificate-level methods, and GetSecurityStatus gathers their results into
 * one record. The ToDebugString overloads render certificate lists and chains as one line per
 * certificate for logs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using Common;
using Common.X509;
using Serialization.BER;
using Security.P4661;
using Security.Context;

using X509Cert = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Store = System.Security.Cryptography.X509Certificates.X509Store;
using X509Chain = System.Security.Cryptography.X509Certificates.X509Chain;
using X509Revocation = System.Security.Cryptography.X509Certificates.X509RevocationMode;
using X509StorageFlags = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using X509Content = System.Security.Cryptography.X509Certificates.X509ContentType;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using X509Certificate2Collection = System.Security.Cryptography.X509Certificates.X509Certificate2Collection;
using X509KeyUsageFlags = System.Security.Cryptography.X509Certificates.X509KeyUsageFlags;
using X509KeyUsageExtension = System.Security.Cryptography.X509Certificates.X509KeyUsageExtension;
using X509BasicConstraintsExtension = System.Security.Cryptography.X509Certificates.X509BasicConstraintsExtension;
using System.Diagnostics.Contracts;
using DORLERIA.Security.Data;

namespace DORLERIA.Security
{
	// ================================================================================================

	public static class PfxCredentialExtensions
	{
		/// <summary>
		/// Default access method for GetAIALocations when the caller passes null.
		/// </summary>
		public const string CaIssuersOID = "1.3.6.1.5.5.7.48.2";

		/// <summary>
		/// Takes the first extension carrying the fixed OID and hands its raw bytes to
		/// P4661CertificateExtension.TryParse; returns null when the certificate has no such
		/// extension.
		/// </summary>
		public static P4661CertificateExtension GetDORLERIACertExtension(this X509Cert certificate)
		{
			P4661CertificateExtension result = null;
			var ext = certificate
				.Extensions
				.Cast<X509Extension>()
				.Where(e => e.Oid.Value == "1.3.6.1.4.1.64584.4994.1")
				.FirstOrDefault();
			if (ext != null) {
				result = P4661CertificateExtension.TryParse(ext.RawData);
			}
			return result;
		}

		public static IEnumerable<string> GetRepositoryURIs(this ISecurityContext security)
		{
			// Gives an empty array when the context has no certificate, so callers such as
			// GetSecurityStatus can call FirstOrDefault with no null check.
			IEnumerable<string> result;
			var cert = security.GetX509Certificate2();
			if(cert != null) {
				result = cert.GetRepositoryURIs();
			}
			else {
				result = new string[0];
			}
			return result;
		}

		/// <summary>
		/// Given an X.509 certificate, this function will extract data storage entry point URLs (typically one)
		/// </summary>
		/// <param name="certificate">X.509 certificate</param>
		/// <returns>Data storage entry point URLs</returns>
		public static IEnumerable<string> GetRepositoryURIs(this X509Cert certificate)
		{
			IEnumerable<string> result;
			var aoncert = certificate.GetDORLERIACertExtension();
			if(aoncert != null) {
				// ToArray hands callers a materialized copy of the sequence rather than a lazy
				// query.
				result = aoncert.RepositoryLocations.ToArray();
			}
			else {
				result = new string[0];
			}
			return result;
		}

		public static X509Certificate2Collection GetX509CertificateCollection(this ISecurityContext security)
		{
			// Only PfxSecurityCredential contexts are accepted; any other kind throws
			// NotSupportedException, and ToDebugString(ISecurityContext) inherits this.
			var credential =
				security as PfxSecurityCredential
				?? throw new NotSupportedException($"E4688-04: credential [{security}] was not supported.");
			return credential.AllCertificates;
		}

		public static byte[] GetCertHash(this ISecurityContext security)
		{
			// Null when the context has no end certificate.
			return security.EndCertificate?.GetCertHash();
		}

		public static string GetCertHashString(this ISecurityContext security)
		{
			string result = null;
			if(security.GetX509Certificate2() is X509Cert cert) {
				result = cert.GetCertHashString();
			}
			return result;
		}

		public static SecurityStatusResult GetSecurityStatus(this ISecurityContext credential)
		{
			// RepositoryURI is the first location, or null when there is none; CertHashString is
			// null when the context has no certificate.
			var result = new SecurityStatusResult()
			{
				KeyID = credential.KeyIdentifier,
				UserName = credential.UserName,
				RepositoryURI = credential.GetRepositoryURIs().FirstOrDefault(),
				HasPrivateKey = credential.HasPrivateKey,
				CertHashString = credential.GetCertHashString(),
			};
			return result;
		}

		public static X509Cert ReloadWithPrivateKey(this X509Cert credcert, bool exportable = false)
		{
			// Round-trips the certificate through a PFX export and import so that the key comes
			// back with PersistKeySet, plus Exportable on request; a certificate without a private
			// key is returned unchanged.
			if(credcert.HasPrivateKey) {
				var tempbytes = new byte[32];
				RandomNumberGenerator.Create().GetBytes(tempbytes);
				// A password from 32 random bytes protects the PFX blob; it is used only by this
				// export and import.
				var temptext = tempbytes.ToBase32();
				var data = credcert.Export(X509Content.Pfx, temptext);
				var flags = X509StorageFlags.PersistKeySet;
				flags |= exportable ? X509StorageFlags.Exportable : 0;
				credcert = new X509Cert(data, temptext, flags);
			}
			return credcert;
		}

		public static bool IsEndEntity(this X509Cert cert)
		{
			// try from extension
			bool? endentity = null;
			// Only the first basic-constraints extension counts, because the loop breaks on it.
			foreach(var extension in cert.Extensions) {
				if(extension.Oid.Value == "2.5.29.19") {
					var bce = (X509BasicConstraintsExtension)extension;
					endentity = bce.CertificateAuthority;
					break;
				}
			}
			// apply rules
			if(endentity == true) return false; // basic constraint says CA
			else if(endentity == false) return true; // basic constraint says not CA
			else if(cert.IsSelfSigned()) return false; // self-signed implies CA
			else if(cert.HasKeyCertSign()) return false; // key-cert-sign usage implies CA
			else return true; // default case implies not CA
		}

		/// <summary>
		/// True only when a key-usage extension exists and has the KeyCertSign bit set; with no
		/// key-usage extension the result is false.
		/// </summary>
		public static bool HasKeyCertSign(this X509Cert cert)
		{
			foreach(var extension in cert.Extensions) {
				if(extension.Oid.Value == "2.5.29.15") {
					var extknu = (X509KeyUsageExtension)extension;
					return (extknu.KeyUsages & X509KeyUsageFlags.KeyCertSign) != 0;
				}
			}
			return false;
		}

		public static string ExtractUserName(this System.Security.Cryptography.X509Certificates.X509Certificate2 c)
		{
			// Prefers the first subject alternative name; only when there is none does it fall
			// back to the subject's common name or email attribute.
			var result = c.GetSubjectAlternateNames().ToList();
			if(result.Count == 0) {
				result.Add(ExtractCommonName(BERNode.Parse(c.SubjectName.RawData)));
			}
			if(result.Count == 0) {
				throw new ArgumentException("R5087-17: unable to extract username from X.509 certificate.");
			}
			return result.First();
		}

		public static IEnumerable<string> GetSubjectAlternateNames(this System.Security.Cryptography.X509Certificates.X509Certificate2 c)
		{
			// Lazy query: each SAN extension is parsed on enumeration, and only entries tagged
			// CS1P or CS2P are read as UTF-8; other name forms are skipped.
			return
				from extension in c.Extensions.Cast<System.Security.Cryptography.X509Certificates.X509Extension>()
				where extension.Oid.Value == "2.5.29.17"
				let store = BERNode.Parse(extension.RawData)
				from node in store.Nodes.Cast<BERNode>()
				where (GenericTag)node.Tag == UniversalTags.CS1P // RfC-822
				   || (GenericTag)node.Tag == UniversalTags.CS2P // DNS
				select node.GetUTF8String();
		}

		public static byte[] GetSKIFromExtension(this System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
		{
			byte[] result;
			var ext = cert.Extensions["2.5.29.14"];
			if(ext != null) {
				var node = BERNode.Parse(ext.RawData);
				// Value is the content of the OCTET STRING that wraps the identifier, so the
				// result holds the key identifier bytes without the tag or length.
				result = node.Value;
			}
			else {
				result = null;
			}
			return result;
		}

		public static byte[] GetSKI(this System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
		{
			// Uses the identifier stated in the certificate and computes one only when the
			// extension is absent.
			return GetSKIFromExtension(cert) ?? ComputeSKI(cert);
		}

		public static byte[] ComputeSKI(this System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
		{
			byte[] result;
			var cer = BERNode.Parse(cert.RawData);
			// Index 6 assumes the optional version field is present, as in v3 certificates:
			// version, serial, signature, issuer, validity, subject, then SubjectPublicKeyInfo.
			var tbs = cer.Nodes[0].Nodes[6]; // TBSCertificate.SubjectPublicKeyInfo
			// Node 1 of SubjectPublicKeyInfo is the subjectPublicKey BIT STRING; hashing it with
			// SHA-1 follows the usual key identifier method.
			result = tbs.Nodes[1].GetBitString().ToSHA1();
			return result;
		}

		public static IEnumerable<string> GetAIALocations(this System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string accessmethod = default)
		{
			// A null access method selects caIssuers.
			accessmethod = accessmethod ?? CaIssuersOID;
			var ext = cert.Extensions["1.3.6.1.5.5.7.1.1"];
			if(ext != null) {
				var node = BERNode.Parse(ext.RawData);
				// Each child is an AccessDescription: node 0 is the method OID and node 1 is the
				// location, yielded as UTF-8. Because this is an iterator, nothing is parsed until
				// the result is enumerated.
				foreach(BERNode ad in node.Nodes) {
					var oid = ad.Nodes[0].GetObjectIdentifier();
					if(oid.ToString() == accessmethod) {
						yield return ad.Nodes[1].GetUTF8String();
					}
				}
			}
		}

		public static string GetTruncatedSubjectName(this System.Security.Cryptography.X509Certificates.X509Certificate2 cert, int maxlength = 40)
		{
			var result = cert.Subject;
			result = result ?? string.Empty;
			// A 50-character subject with maxlength 40 becomes its first 37 characters plus "...",
			// which is 40 in total.
			result = result.Length <= maxlength ? result : result.Substring(0, maxlength - 3) + "...";
			return result;
		}

		public static byte[] GetSubjectPublicKey(this System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
		{
			var cert_node = BERNode.Parse(cert.RawData);
			// Same index assumption as ComputeSKI; the result is the whole SubjectPublicKeyInfo
			// encoding with its tag and length, not only the key bits.
			var tbs = cert_node.Nodes[0].Nodes[6];
			var tbs_outer_bytes = tbs.GetOuterBytes();
			return tbs_outer_bytes;
		}

		public static string ToDebugString(this ISecurityContext s)
		{
			string result = null;
			if(s != null) {
				// Goes through GetX509CertificateCollection, so a context that is not
				// PfxSecurityCredential throws here; a null context gives null.
				result = $"D5027-11: X.509 {s.UserName} [{s.GetType().Name}]:\n{s.GetX509CertificateCollection().ToDebugString()}";
			}
			return result;
		}

		public static string ToDebugString(this System.Security.Cryptography.X509Certificates.X509Chain chain)
		{
			var result = new StringBuilder();
			// With an empty status array FirstOrDefault yields a default struct, which prints as
			// NoError.
			var chainstatus = chain.ChainStatus.FirstOrDefault();
			result.AppendFormat("M4687-08: X.509 chain (status: {0}):", chainstatus.Status);
			foreach(var element in chain.ChainElements) {
				result.AppendLine();
				// The text is already interpolated and then used as a format string, so a brace in
				// a subject or status message can make AppendFormat throw. Mono gives no status
				// array for an element it did not verify.
				result.AppendFormat(
					$"D4811-19: {element.Certificate.GetCertHashString()} {element.Certificate.Subject.PadRight(36)}" +
					$" {(element.ChainElementStatus ?? new System.Security.Cryptography.X509Certificates.X509ChainStatus[0]).Select(s => $"[{s.Status}]: {s.StatusInformation.Trim()}").ToSeparatorList()}"
				);
			}
			return result.ToString();
		}

		public static string ToDebugString(this IEnumerable<X509Cert> argument)
		{
			var result = new StringBuilder();
			if(argument != null) {
				foreach(var certificate in argument) {
					if(0 < result.Length) result.AppendLine();
					// Fields per line: certificate hash, key identifier, "o" when subject equals
					// issuer, "*" when a private key is present, algorithm label, not-before date,
					// and the subject cut to 40 characters.
					result.AppendFormat(
						$"D4811-69: " +
						$"{certificate.GetCertHashString()}|" +
						$"{certificate.GetOuterKeyIdentifier().To20String()}|" +
						$"{(certificate.Subject == certificate.Issuer ? "o" : "-")}" +
						$"{(certificate.HasPrivateKey ? "*" : "-")}|" +
						$"{GetAlgorithmName(certificate.GetKeyAlgorithm()).PadRight(3)}|" +
						$"{certificate.NotBefore.ToString("yyyy-MM-dd")}|" +
						$"{TruncateString(certificate.Subject, 40)}"
					);
				}
			}
			else {
				result.Append("R5006-02:NullArgument");
			}
			return result.ToString();
		}

		private static string GetAlgorithmName(string oid)
		{
			// Maps the key algorithm OID to a short label for the debug line; unknown algorithms
			// show "?".
			switch(oid) {
				case "1.2.840.10045.2.1":
					return "ECC";
				case "1.2.840.113549.1.1.1":
					return "RSA";
				default:
					return "?";
			}
		}

		public static string ToDebugString(this X509Certificate2Collection argument)
		{
			return argument != null
				? argument.Cast<X509Cert>().ToDebugString()
				: "R5072-10:NullArgument";
		}

		public static string ToShortDebugString(this X509Certificate2Collection argument)
		{
			var result = new StringBuilder();
			foreach(var certificate in argument.Cast<X509Cert>()) {
				// Subjects are joined in collection order with " <- ".
				if(0 < result.Length) result.Append(" <- ");
				result.Append(certificate.Subject);
			}
			return result.ToString();
		}

		public static string ToPrintableString(this X509Cert c)
		{
			return c != null ? $"{c.GetCertHashString()} {c.Subject}" : null;
		}

		private static string TruncateString(string argument, int length = 40)
		{
			// A string no longer than length is returned as is; a 45-character string with length
			// 40 becomes 37 characters plus "...".
			return length < argument.Length ? argument.Substring(0, length - 3) + "..." : argument;
		}

		private static string ExtractCommonName(BERNode dn)
		{
			string result = null;
			// Flattens the RDN sets into attribute-value sequences and takes the first one, in DN
			// order, that is a commonName or an emailAddress; it throws when there is neither.
			foreach(var atv in (from s in dn.Nodes.SelectMany(s => s.Nodes) where (GenericTag)s.Tag == UniversalTags.SEQUENCE && 2 <= s.Nodes.Count select s)) {
				var oid = atv.Nodes[0].GetObjectIdentifier();
				if(oid.CompareTo("2.5.4.3") == 0) {
					result = ExtractDNValue(atv.Nodes[1]);
					break;
				}
				else if(oid.CompareTo("1.2.840.113549.1.9.1") == 0) {
					result = ExtractDNValue(atv.Nodes[1]);
					break;
				}
			}
			if(result == null) {
				throw new ArgumentException("E5142-06: unable to extract common-name from distinguished-name.");
			}
			return result;
		}

		private static string ExtractDNValue(BERNode node)
		{
			string result;
			// BMPString holds UTF-16 big-endian text; every other string type is read as UTF-8.
			if((GenericTag)node.Tag == UniversalTags.BMPString) {
				result = Encoding.BigEndianUnicode.GetString(node.Value);
			}
			else {
				result = node.GetUTF8String();
			}
			return result;
		}
	}
}
