/*
 * Static catalog of ObjectIdentifier values, parsed once at type initialization and shared across
 * the library: naming attributes, certificate extension identifiers, extended key usage purposes,
 * and signature, public-key, curve and cipher algorithm identifiers. AttributeNameRFC2253 maps the
 * first five to short names, and the extension classes return their entry as ID. Because every
 * field is static readonly, an entry that Parse cannot read would fail type initialization and
 * make every member of this class unusable.
 */
using Common;
using Serialization.BER;

namespace Security.X500
{
	public static class ObjectIdentifiers
	{
		// RSADSI OID = 1.2.840.113549

		// names of X.520
		// http://support.microsoft.com/kb/111544

		// 2.5.4.n where n = 3,6,7,8,9,10 and 11
		// 2.5.4.10 - organization
		// 2.5.4.11 - org unit

		// commonName (CN) - 2.5.4.3
		// countryName (C) - 2.5.4.6
		// localityName (L) - 2.5.4.7
		// stateOrProvinceName (ST) - 2.5.4.8
		// streetAddress (street) - 2.5.4.9
		// organizationName (O) 2.5.4.10
		// organizationUnitName (OU) - 2.5.4.11

		// extended
		// 2.5.4.5 - dn qualifier
		// 2.5.4.12 - title
		// 2.5.4.13 - relevant country

		// subjects 1.3.6.1.4.1.311.60.2

		public static readonly ObjectIdentifier CommonNameAttribute = ObjectIdentifier.Parse("2.5.4.3");

		public static readonly ObjectIdentifier CountryAttribute = ObjectIdentifier.Parse("2.5.4.6");

		public static readonly ObjectIdentifier OrganizationAttribute = ObjectIdentifier.Parse("2.5.4.10");

		public static readonly ObjectIdentifier OrganizationUnitAttribute = ObjectIdentifier.Parse("2.5.4.11");

		/// <summary>
		/// Email sits under the PKCS #9 arc rather than 2.5.4, yet DistinguishedName treats it like
		/// the other naming attributes under the short name E.
		/// </summary>
		public static readonly ObjectIdentifier EmailAttribute = ObjectIdentifier.Parse("1.2.840.113549.1.9.1");

		// ==================================================================================

		public static readonly ObjectIdentifier SubjectKeyIdentifierExtension = ObjectIdentifier.Parse("2.5.29.14");

		public static readonly ObjectIdentifier SubjectAlternativeNameExtension = ObjectIdentifier.Parse("2.5.29.17");

		public static readonly ObjectIdentifier KeyUsageExtension = ObjectIdentifier.Parse("2.5.29.15");

		public static readonly ObjectIdentifier BasicConstraintsExtension = ObjectIdentifier.Parse("2.5.29.19");

		public static readonly ObjectIdentifier CRLDistributionPointsExtension = ObjectIdentifier.Parse("2.5.29.31");

		public static readonly ObjectIdentifier AuthorityKeyIdentifierExtension = ObjectIdentifier.Parse("2.5.29.35");

		public static readonly ObjectIdentifier ExtendedKeyUsageExtension = ObjectIdentifier.Parse("2.5.29.37");

		/// <summary>
		/// Arc that the two purposes below extend with .1 and .2.
		/// </summary>
		public static readonly ObjectIdentifier IdKpExtendedKeyUsageArc = ObjectIdentifier.Parse("1.3.6.1.5.5.7.3");

		public static readonly ObjectIdentifier EkuServerAuthentication = ObjectIdentifier.Parse("1.3.6.1.5.5.7.3.1");

		public static readonly ObjectIdentifier EkuClientAuthentication = ObjectIdentifier.Parse("1.3.6.1.5.5.7.3.2");
		
		/// <summary>
		/// This entry and the next are written with spaces instead of dots; keep that form in mind
		/// if the syntax Parse accepts is ever changed.
		/// </summary>
		public static readonly ObjectIdentifier RSA = ObjectIdentifier.Parse("1 2 840 113549 1 1 1");

		public static readonly ObjectIdentifier SHA1RSA = ObjectIdentifier.Parse("1 2 840 113549 1 1 5");

		public static readonly ObjectIdentifier SHA256RSA = ObjectIdentifier.Parse("1.2.840.113549.1.1.11");

		public static readonly ObjectIdentifier SHA256ECDSA = ObjectIdentifier.Parse("1.2.840.10045.4.3.2");

		public static readonly ObjectIdentifier EC = ObjectIdentifier.Parse("1.2.840.10045.2.1");

		public static readonly ObjectIdentifier ECPrime256v1 = ObjectIdentifier.Parse("1.2.840.10045.3.1.7");
		
		public static readonly ObjectIdentifier secp224r1 = ObjectIdentifier.Parse("1.3.132.0.33");

		public static readonly ObjectIdentifier AES = ObjectIdentifier.Parse("2.16.840.1.101.3.4.1");
	}
}
