/*
 * RSA public key holding modulus and exponent bytes and building an RSA algorithm object from them
 * on first use. Decode reads both integers from a SEQUENCE, modulus first. Encode writes them back
 * in the same order and wraps the encoded SEQUENCE in a bit string.
 */
using Serialization.BER;
using Security.Methods;
using Security.Methods.Asymmetric;
using System;
using System.Security.Cryptography;
using Security.Converters;
namespace Security.X509
{
	public class RSAPublicKeyInfo : PublicKeyInfo
	{
		Lazy<AsymmetricAlgorithm> _key;
		byte[] _exponent;
		byte[] _modulus;
		static readonly AsymmetricMethod _algorithm = new RSAPublicKey();
		public override AsymmetricMethod Algorithm { get => _algorithm; }
		public byte[] Modulus
		{
			get => _modulus;
			set
			{
				_modulus = value;
				InvalidateKey();
			}
		}
		public byte[] PublicExponent
		{
			get => _exponent;
			set
			{
				_exponent = value;
				InvalidateKey();
			}
		}
		/// <summary>
		/// First access builds the key from the current Modulus and PublicExponent; a later setter
		/// call replaces the Lazy so the next access rebuilds it.
		/// </summary>
		public override AsymmetricAlgorithm Key => _key.Value;
		public RSAPublicKeyInfo()
		{
			InvalidateKey();
		}
		public RSAPublicKeyInfo(byte[] content) : this()
		{
			Decode(content);
		}
		public RSAPublicKeyInfo(RSA rsa) : this()
		{
			RSAParameters p = rsa.ExportParameters(false);
			this.PublicExponent = p.Exponent;
			this.Modulus = p.Modulus;
		}
		void InvalidateKey()
		{
			// A new Lazy is made only when none exists or the current one already produced a key.
			// An unevaluated one is reused, since it reads the current fields when first used.
			if (_key == null || _key.IsValueCreated)
			{
				_key = new Lazy<AsymmetricAlgorithm>(ValidateKey);
			}
		}
		AsymmetricAlgorithm ValidateKey()
		{
			RSA r;
			RSAParameters p;
			p = new RSAParameters();
			p.Modulus = Modulus;
			p.Exponent = PublicExponent;
			r = new RSACryptoServiceProvider();
			r.ImportParameters(p);
			return r;
		}
		protected override BERNode EncodePublicKey()
		{
			return BERNode.CreateBitString(Encode().GetOuterBytes());
		}
		void Decode(byte[] content)
		{
			BERNode x = BERNode.Parse(content);
			Modulus = x.Nodes[0].GetUnsignedInteger();
			PublicExponent = x.Nodes[1].GetUnsignedInteger();
		}
		BERNode Encode()
		{
			BERNode x = BERNode.CreateSequence();
			x.Nodes.Add(BERNode.CreateUnsignedInteger(Modulus));
			x.Nodes.Add(BERNode.CreateUnsignedInteger(PublicExponent));
			return x;
		}
	}
}
