/*
 * Reads X.509 certificates by parsing their raw DER with BERNode, and converts public keys to and
 * from the SubjectPublicKeyInfo DER structure. CommonX509Methods uses that structure (element 6 of
 * the TBSCertificate) for key identifiers. It also looks up name attributes by OID, and signs and
 * verifies RSA data with SHA-256 and PKCS#1 v1.5 padding. PublicKeySerializer reads the algorithm
 * OID to choose an RSA or EC decoder, and chooses an encoder by the key object's runtime type. Any
 * other key algorithm throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Serialization.BER;


namespace Common.X509
{

	public static class CommonX509Methods
	{
		static readonly ObjectIdentifier idRSA = ObjectIdentifier.Parse("1.2.840.113549.1.1.1");
		public static byte[] GetOuterKeyIdentifier(this X509Certificate2 cert)
		{
			var info = BERNode.Parse(cert.RawData);
			var tbs = info.Nodes[0];
			// Index 6 is subjectPublicKeyInfo only when the explicit version field is present
			// ahead of the serial number, signature, issuer, validity and subject, as in v3
			// certificates.
			var subi = tbs.Nodes[6];
			// The SHA-1 covers the whole SubjectPublicKeyInfo, including its tag and length bytes,
			// not just the key bit string.
			var skid = subi.GetOuterBytes().ToSHA1();
			return skid;
		}

		public static byte[] GetSubjectPublicKeyInfo(this X509Certificate2 certificate)
		{
			var info = BERNode.Parse(certificate.GetRawCertData());
			var tbs = info.Nodes[0];
			var spkey = tbs.Nodes[6];
			var binary = spkey.GetOuterBytes();
			return binary;
		}
		public static string GetRelativeDistinguishedName(this X509Certificate2 cert, string attrtagoroid, bool issuer = false)
		{
			var oids = TranslateRdnNameToOids(attrtagoroid).ToArray();
			var dnds = issuer ? cert.IssuerName.RawData : cert.SubjectName.RawData;
			var dn = BERNode.Parse(dnds);
			var dnval = ExtractDistinguishedName(dn, oids);
			return dnval;
		}
		public static bool IsSelfSigned(this X509Certificate2 cert)
		{
			var subject = cert.SubjectName;
			var issuer = cert.IssuerName;
			// Compares DER encodings byte for byte, so equal names written with different string
			// types compare unequal. The signature is not checked.
			var yes = subject.RawData.SequenceEqual(issuer.RawData);
			return yes;
		}
		public static byte[] ComputePKCS1Signature(this X509Certificate2 c, byte[] tobesigned)
		{
			byte[] signature;
			var oid = ObjectIdentifier.Parse(c.GetKeyAlgorithm());
			if(oid == idRSA) { 
				using var rsa = c.GetRSAPrivateKey();
				// SignData computes the SHA-256 hash itself, so the caller passes the raw data.
				signature = rsa.SignData(
					tobesigned,
					HashAlgorithmName.SHA256,
					RSASignaturePadding.Pkcs1);
			}
			else 
				throw new NotSupportedException($"E4536-31: signature algorithm {oid} was not supported.");
			return signature;
		}

		public static bool VerifyPKCS1Signature(this X509Certificate2 c, byte[] tobesigned, byte[] verifydata)
		{
			bool verified;
			var oid = ObjectIdentifier.Parse(c.GetKeyAlgorithm());
			if(oid == idRSA) { 
				using var rsa = c.GetRSAPublicKey();
				// Hashing with ToSHA256 and then calling VerifyHash matches what SignData does, so
				// this verifies signatures made by ComputePKCS1Signature.
				verified = rsa.VerifyHash(
					tobesigned.ToSHA256(),
					verifydata,
					HashAlgorithmName.SHA256,
					RSASignaturePadding.Pkcs1);
			}
			else
				throw new NotSupportedException($"E4536-32: signature algorithm {oid} was not supported.");
			return verified;
		}

		public static string ToPrintableString(this X509Certificate2 c)
		{
			// A null certificate yields null, not an empty string.
			return c == null ? default : c.GetCertHashString() + " " + c.Subject;
		}
		public static string ToDebugString(this X509Certificate2Collection argument)
		{
			var s = new StringBuilder();
			if(null != argument) { 
				foreach(var cert in argument) {
					// Adds a newline only between entries, so the result has no trailing line
					// break.
					if(0 < s.Length) s.AppendLine();
					s.Append($"D4811-79: "
						+ cert.GetCertHashString() + " "
						+ (cert.HasPrivateKey ? "*" : "-") + " "
						+ cert.Subject.PadRight(36));
					}
			}
			else { 
				s.Append("R5006-02:NullArgument");
			}
			return s.ToString();

		}
		static IEnumerable<string> TranslateRdnNameToOids(string attrtagoroid)
		{
			switch(attrtagoroid?.ToUpper()) {
			case null: throw new ArgumentNullException(nameof(attrtagoroid));
			case "CN": yield return "2.5.4.3"; yield break;
			case "OU": yield return "2.5.4.11"; yield break;
			case "O": yield return "2.5.4.10"; yield break;
			case "E": yield return "1.2.840.113549.1.9.1"; yield break;
			case "L": yield return "2.5.4.7"; yield break;
			case "C": yield return "2.5.4.6"; yield break;
			case "ST": yield return "2.5.4.8"; yield break;
			default: yield return attrtagoroid; yield break;
			}
		}

		static string ExtractDistinguishedName(BERNode dn, params string[] oids)
		{
			string value = null;
			// A Name is a SEQUENCE of SETs, each holding SEQUENCE { OID, value } pairs. The sets
			// are flattened and only sequences with at least two children are kept.
			var dnset = from set in dn.Nodes.SelectMany(s => s.Nodes)
						where set.Tag == UniversalTags.SEQUENCE
							&& 2 <= set.Nodes.Count
						select set;

			foreach(var attr in dnset) {
				var id = attr.Nodes[0].GetObjectIdentifier();

				// The first matching attribute in encoding order wins; if none matches, the result
				// stays null.
				if(oids.Contains(id.ToString())) {
					value = ExtractDNValue(attr.Nodes[1]);
					break;
				}
			}
			return value;
		}
		static string ExtractDNValue(BERNode node)
		{
			string dnval;
			// BMPString holds UTF-16 big-endian text; every other string type is decoded as UTF-8.
			if(node.Tag == UniversalTags.BMPString) {
				dnval = Encoding.BigEndianUnicode.GetString(node.Value);
			}
			else { // UTF8String = 12, PrintableString = 19, T61String = 20, IA5String = 22, etc
				dnval = node.GetUTF8String();
			}
			return dnval;
		}
	}

	public static class PublicKeySerializer
	{
		static readonly ObjectIdentifier idRSA = ObjectIdentifier.Parse(@"1.2.840.113549.1.1.1");
		static readonly ObjectIdentifier idEC = ObjectIdentifier.Parse(@"1.2.840.10045.2.1");
		public static readonly ObjectIdentifier prime256v1 = ObjectIdentifier.Parse(@"1.2.840.10045.3.1.7");


		public static AsymmetricAlgorithm DecodePublicKey(byte[] pkcs1)
		{
			// The input is read as SEQUENCE { AlgorithmIdentifier, BIT STRING }, and the bit
			// string contents are handed to the algorithm-specific decoder.
			var root = BERNode.Parse(pkcs1);
			var algs = root.Nodes[0];
			var algoid = algs.Nodes[0].GetObjectIdentifier();
			AsymmetricAlgorithm alg;
			var binkey = root.Nodes[1].GetBitString();
			if(algoid == idRSA) {
				alg = DecodeRSAPublicKey(binkey);
			}
			else if(algoid == idEC) {
				// For EC keys, the second element of the AlgorithmIdentifier is the named-curve
				// OID.
				var curveid = algs.Nodes[1].GetObjectIdentifier();
				alg = DecodeECPublicKey(curveid, binkey);
			}
			else
				throw new NotSupportedException($"E5198-21: public-key algorithm {algoid} was not supported.");
			return alg;
		}
		public static byte[] EncodePublicKey(AsymmetricAlgorithm argument)
		{
			byte[] pkcs1;
			switch(argument) {
			case RSA rsa: pkcs1 = EncodeRsaPublicKey(rsa); break;
			case ECDsa ec: pkcs1 = EncodeECPublicKey(ec); break;
			default: throw new NotSupportedException($"E5198-21: public-key [{argument}] was not supported.");
			}
			return pkcs1;
		}
		public static byte[] EncodeECPublicKey(ECDsa ec)
		{
			return EncodeECPublicKeyParameters(ec.ExportParameters(false));
		}
		public static byte[] EncodeECPublicKeyParameters(ECParameters argument)
		{
			BERNode root;
			// The curve OID is taken from the parameters; prime256v1 is used when they carry none.
			var curveoid = argument.Curve.Oid?.Value;
			var ncoder = BERNode.CreateSequence(
				BERNode.CreateObjectIdentifier(idEC),
				BERNode.CreateObjectIdentifier(string.IsNullOrEmpty(curveoid) ? prime256v1 : ObjectIdentifier.Parse(curveoid)));
			var binenc = BERNode.CreateBitString(
				new byte[] { 4 }.Concat(argument.Q.X).Concat(argument.Q.Y));
			root = BERNode.CreateSequence(ncoder, binenc);
			return root.GetOuterBytes();
		}

		public static ECParameters DecodeECPublicKeyParameters(ObjectIdentifier curveid, byte[] encodedkey)
		{
			ECParameters pkey;

			var length = encodedkey.Length;
			// Accepts only an odd length with a leading 0x04 byte. For example, 65 bytes give a
			// coordinate length of 32: X is bytes 1–32 and Y is bytes 33–64.
			if(!(1 <= length && 1 == (length & 1) && 4 == encodedkey[0])) {
				throw new ArgumentException("E5198-18: invalid EC public key.");
			}
			length = (length - 1) / 2;
			// ECCurve.CreateFromOid fails later if the curve OID is not one the platform knows.
			pkey = new ECParameters {
				Curve = ECCurve.CreateFromOid(new Oid(curveid.ToString())),
				Q = new ECPoint {
					X = encodedkey.Extract(1, length),
					Y = encodedkey.Extract(1 + length, length),
				}
			};
			return pkey;
		}

		public static AsymmetricAlgorithm DecodeECPublicKey(ObjectIdentifier curveid, byte[] encodedkey)
		{
			AsymmetricAlgorithm key;
			var pkey = DecodeECPublicKeyParameters(curveid, encodedkey);
			key = ECDsa.Create(pkey);
			return key;
		}



		public static byte[] EncodeRsaPublicKey(RSA rsa)
		{
			return EncodeRSAPublicKeyParameters(rsa.ExportParameters(false));
		}

		public static byte[] EncodeRSAPublicKeyParameters(RSAParameters argument)
		{
			BERNode pkcs1;
			BERNode pkcs8spec = BERNode.CreateSequence(
						BERNode.CreateUnsignedInteger(argument.Modulus),
						BERNode.CreateUnsignedInteger(argument.Exponent));
			var algs = BERNode.CreateSequence(
				BERNode.CreateObjectIdentifier(idRSA),
				new BERNode(UniversalTags.NULL)
				);
			// The DER of the RSAPublicKey becomes the contents of the subjectPublicKey bit string.
			var bitcoded = BERNode.CreateBitString(pkcs8spec.GetOuterBytes());
			pkcs1 = BERNode.CreateSequence(algs, bitcoded);
			return pkcs1.GetOuterBytes();
		}

		public static RSA DecodeRSAPublicKey(byte[] argument)
		{
			RSA key;
			var pkcs8spec = new RSAParameters();
			// The argument is the bit string contents from DecodePublicKey: the RSAPublicKey DER
			// with its modulus and exponent.
			var derform = BERNode.Parse(argument);
			pkcs8spec.Modulus = derform.Nodes[0].GetUnsignedInteger();
			pkcs8spec.Exponent = derform.Nodes[1].GetUnsignedInteger();
			key = RSA.Create();
			key.ImportParameters(pkcs8spec);
			return key;
		}


	}
}
