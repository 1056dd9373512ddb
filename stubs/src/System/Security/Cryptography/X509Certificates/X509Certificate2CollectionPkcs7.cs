// STAND-IN for the PKCS#7 half of the framework's X509Certificate2Collection.Export and Import.
// Under Mono 6.8, Export(X509ContentType.Pkcs7) returns null and Import of a PKCS#7 certificate
// set throws; Mono's SignedCms decodes such a set but encodes none without a signer. ExportPkcs7
// writes the certificates-only PKCS#7 (a SignedData without signers, in the collection's order)
// through BouncyCastle; ImportPkcs7 reads one through SignedCms. Both do the same on .NET Framework.
using System.Linq;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

namespace System.Security.Cryptography.X509Certificates
{
	public static class X509Certificate2CollectionPkcs7
	{
		public static byte[] ExportPkcs7(this X509Certificate2Collection collection)
		{
			// A BER set written in definite lengths keeps the collection's order (a DER set would sort it).
			var certificates = new BerSet(collection.Cast<X509Certificate2>().Select(c => Asn1Object.FromByteArray(c.RawData)).ToArray());
			var signed = new SignedData(new DerSet(), new ContentInfo(CmsObjectIdentifiers.Data, null), certificates, null, new DerSet());
			return new ContentInfo(CmsObjectIdentifiers.SignedData, signed).GetEncoded(Asn1Encodable.DL);
		}

		public static void ImportPkcs7(this X509Certificate2Collection collection, byte[] rawData)
		{
			var cms = new Pkcs.SignedCms();
			cms.Decode(rawData);
			collection.AddRange(cms.Certificates);
		}
	}
}
