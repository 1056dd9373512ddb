using System;
using System.Security.Cryptography;

using Common;
using Serialization.BER;
using Security.Methods;
using Security.Methods.Asymmetric;

namespace Security.X509
{
	/// <summary>
	/// see https://tools.ietf.org/html/rfc3447#appendix-C - used by RSA public keys in X.509
	/// </summary>
	public class RSAPublicKeyInfo: PublicKeyInfo
	{
		// key structure
		private Lazy<AsymmetricAlgorithm> _key = null;
		byte[ ] _exponent;
		byte[ ] _modulus;
		private static readonly AsymmetricMethod _algorithm = new RSAPublicKey();

		public override AsymmetricMethod Algorithm { get { return _algorithm; } }

		/// <summary>
		/// The RSA public key modulus.
		/// https://tools.ietf.org/html/rfc3447#appendix-C
		/// </summary>
		/// <value>The modulus.</value>
		public byte[] Modulus {
			get { return _modulus; }
			set {
				_modulus = value;
				InvalidateKey();
			}
		}

		/// <summary>
		/// The RSA public key exponent.
		/// https://tools.ietf.org/html/rfc3447#appendix-C
		/// </summary>
		/// <value>The public exponent.</value>
		public byte[] PublicExponent {
			get { return _exponent; }
			set {
				_exponent = value;
				InvalidateKey();
			}
		}

		public override AsymmetricAlgorithm Key {
			get { return _key.Value; }
		}
		 
		public RSAPublicKeyInfo()
		{
			// Ensures _key is non-null before the property setters run in the chained
			// constructors.
			InvalidateKey();
		}

		public RSAPublicKeyInfo(byte[] content): this()
		{
			Decode(content);
		}

		public RSAPublicKeyInfo(RSA rsa): this()
		{
			RSAParameters pars = rsa.ExportParameters(false);

			PublicExponent = pars.Exponent;
			Modulus = pars.Modulus;
		}

		private void InvalidateKey()
		{
			// An unevaluated Lazy reads the current modulus and exponent when first used, so it is
			// replaced only once a key has been built from older values.
			if (_key == null || _key.IsValueCreated) {
				_key = new Lazy<AsymmetricAlgorithm>(ValidateKey);
			}
		}

		/// <summary>
		/// Runs on first access to Key; the resulting RSA object reflects the modulus and exponent
		/// at that moment.
		/// </summary>
		private AsymmetricAlgorithm ValidateKey()
		{
			RSA rv;
			RSAParameters pars = new RSAParameters();

			// don't want this function to need exception handling
			pars.Modulus = Modulus;
			pars.Exponent = PublicExponent;

			rv = new RSACryptoServiceProvider();
			rv.ImportParameters(pars);

			return rv;
		}

		/// <summary>
		/// The BIT STRING content is the full DER of the RSAPublicKey SEQUENCE, including its tag
		/// and length.
		/// </summary>
		protected override BERNode EncodePublicKey()
		{
			// bit string wraps an octet string
			return BERNode.CreateBitString(Encode().GetOuterBytes());
		}

		private void Decode (byte[] content)
		{
			BERNode node = BERNode.Parse(content);

			// RSAPublicKey order is modulus first, then public exponent; Encode writes the same
			// order.
			Modulus = node.Nodes[0].GetUnsignedInteger();
			PublicExponent = node.Nodes[1].GetUnsignedInteger();	// do not be confused
		}

		private BERNode Encode()
		{
			var mod = BERNode.CreateUnsignedInteger(Modulus);
			var exp = BERNode.CreateUnsignedInteger(PublicExponent);

			// See https://tools.ietf.org/html/rfc3447#appendix-C
			return BERNode.CreateSequence(mod, exp);
		}
	}
}
