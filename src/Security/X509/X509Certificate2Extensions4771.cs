using System.Security.Cryptography.X509Certificates;
using Common;
using Serialization.BER;
using Security.X500;
using Security.Methods;
using Security.X509.Extensions;
using Security.Converters;

namespace Security.X509
{
	/// <summary>
	/// Certificate data access extensions.
	/// </summary>
	/// <seealso cref="X509Certificate2"/>
	public static class X509Certificate2Extensions4771
	{
		/// <summary>
		/// Hashes the complete SubjectPublicKeyInfo, matching PublicKeyInfo.KeyID rather than the
		/// subject key identifier below.
		/// </summary>
		public static byte[] GetKeyIdentifier(this X509Certificate2 cert)
		{
			// hash of the complete encoded SubjectPublicKeyInfo
			var node = BERNode.Parse(cert.RawData);
			// Index 6 is the SPKI only when the explicit version [0] field is present in the
			// TBSCertificate.
			var spki = node.Nodes[0].Nodes[6];
			var rv = spki.GetOuterBytes().ToSHA1();

			return rv;
		}

		/// <summary>
		/// Method returns the contingent identity name from the X509 certificate.
		/// </summary>
		/// <returns>The contingent name or throws if not present, unless @nothrow is true..</returns>
		/// <param name="cert">X509Certificate2</param>
		public static string GetContingentName(this X509Certificate2 cert, bool nothrow = false)
		{
			string rv;
			var dn = new DistinguishedName(cert.SubjectName.RawData);

			// The first "O" attribute is used; an empty value counts as missing.
			if (string.IsNullOrEmpty(rv = dn.GetFirstOccurenceOf("O"))) {
				if (!nothrow) {
					throw new System.ApplicationException("E4762-05: contingent name not present in certificate.");
				}

				rv = null;
			}

			return rv;
		}

		/// <summary>
		/// Method returns the Subject.CommonName = principal name from the X509 certificate.
		/// </summary>
		/// <returns>The user name from the Subject.CommonName field.</returns>
		/// <param name="cert">X509Certificate2 holding the name data.</param>
		public static string GetPrincipalName(this X509Certificate2 cert)
		{
			string rv;
			var dn = new DistinguishedName(cert.SubjectName.RawData);
			rv = DistinguishedNameConverter.ConvertToPrincipalName(dn);
			return rv;
		}

		/// <summary>
		/// Method returns the user-name/kid or device/kid from the X509 certificate contents.
		/// </summary>
		/// <returns>The platform qualified user name when the certificate is self-signed (root) and returns only the user principal name when the user is subordinate.</returns>
		/// <param name="cert">X509Certificate2 holding the name data.</param>
		public static string GetQualifiedUserName(this X509Certificate2 cert)
		{
			// Self-issued is decided by comparing the issuer and subject name strings; the
			// signature is not checked.
			var iss = cert.Issuer == cert.Subject;

			// subordinates get the unqualified username
			string rv,
				username = cert.GetPrincipalName();

			// the root issuer will use the KID to qualify the file name.
			if (iss) {
				// Example result: "name/" followed by the base32 SHA-1 of the SPKI.
				rv = username + "/" + cert.GetKeyIdentifier().ToBase32();
			}

			else {
				rv = username;
			}

			return rv;
		}

		/// <summary>
		/// Gets the subject public key from the certificate DER-encoding.
		/// </summary>
		/// <returns>The subject public key.</returns>
		/// <param name="cert">Cert.</param>
		public static byte[] GetSubjectPublicKey(this X509Certificate2 cert)
		{
			// we need this to be the complete SubjectPublicKeyInfo
			// for reconstruction on a node. So we have to decode
			// the certificate in order to get what we need.

			var node = BERNode.Parse(cert.RawData);
			var spki = node.Nodes[0].Nodes[6];
			var value = spki.GetOuterBytes();

			return value;
		}

		/// <summary>
		/// Gets the subject key identifier from the DER encoding of the certificate.
		/// </summary>
		/// <returns>The subject key identifier.</returns>
		/// <param name="cert">Cert.</param>
		public static byte[] GetSubjectKeyIdentifier(this X509Certificate2 cert)
		{
			var node = BERNode.Parse(cert.RawData);
			var spki = node.Nodes[0].Nodes[6];
			// Hashes only the key bits inside the BIT STRING, so the result differs from
			// GetKeyIdentifier for the same certificate.
			var value = spki.Nodes[1].GetBitString();
			var rv = value.ToSHA1();

			return rv;
		}

		/// <summary>
		/// Gets the certificate name.
		/// </summary>
		/// <returns>The certificate name.</returns>
		/// <param name="cert">Cert.</param>
		/// <param name="issuer">If set to <c>true</c> issuer.</param>
		public static BERNode GetCertificateName(this X509Certificate2 cert, bool issuer)
		{
			var node = BERNode.Parse(cert.RawData);
			// With the version field present, TBSCertificate index 3 is the issuer name and 5 the
			// subject name.
			var name = node.Nodes[0].Nodes[issuer ? 3 : 5];

			return name;
		}
	}
}
