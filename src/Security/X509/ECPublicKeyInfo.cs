/*
 * Wraps an elliptic-curve public key. The constructor first maps the curve OID to an ECCurve, then
 * decodes the point bytes into an ECDsa instance exposed as Key. For output, EncodeAlgorithmID
 * writes the algorithm OID and the curve OID, and EncodePublicKey writes the point as a bit
 * string. The _curve and _dsa set during construction drive both directions.
 */
using System;
using System.Security.Cryptography;
using Common;
using Serialization.BER;
using Security.Converters;
using Security.Methods;
using Security.Methods.Asymmetric;
using Security.X500;

namespace Security.X509
{
	/// <summary>
	/// see https://tools.ietf.org/html/rfc5480#section-2.1.1
	/// </summary>
	internal class ECPublicKeyInfo : PublicKeyInfo
	{
		private ECDsa _dsa;
		private ECCurve _curve;

		public override AsymmetricMethod Algorithm {
			get {
				return new ECDSAPublicKey();
			}
		}

		public override AsymmetricAlgorithm Key {
			get {
				return _dsa;
			}
		}

		public ECPublicKeyInfo(ObjectIdentifier algpar, byte[] argument)
		{
			_curve = SelectCurve(algpar);
			Decode(argument);
		}

		ECCurve SelectCurve(ObjectIdentifier algpar)
		{
			string algid = algpar.ToString();
			var oid = System.Security.Cryptography.Oid.FromOidValue(algid, OidGroup.All);
			var curve = ECCurve.CreateFromOid(oid);

			return curve;
		}

		protected override BERNode EncodeAlgorithmID()
		{
			BERNode algnode = BERNode.CreateObjectIdentifier(AlgorithmConverter.GetAlgorithmIdentifier(Algorithm));
			BERNode crvnode = BERNode.CreateObjectIdentifier(_curve.Oid.Value);
			BERNode rv = BERNode.CreateSequence(algnode, crvnode);

			return rv;
		}

		protected override BERNode EncodePublicKey()
		{
			return BERNode.CreateBitString(Encode());
		}

		private byte[] Encode()
		{
			// only supported with uncompressed points at the moment
			ECParameters pars = _dsa.ExportParameters(false);
			byte[] rv;

			// The output is one 0x04 byte, then X, then Y. For P-256 each coordinate is 32 bytes,
			// giving 65 bytes in total.
			rv = new byte[1 + pars.Q.X.Length + pars.Q.Y.Length];
			rv[0] = 0x04;

			Array.Copy(pars.Q.X, 0, rv, 1, pars.Q.X.Length);
			Array.Copy(pars.Q.Y, 0, rv, 1 + pars.Q.X.Length, pars.Q.Y.Length);

			return rv;
		}

		private void Decode(byte[] argument)
		{
			// refer to the export data representation above
			int size = (argument.Length - 1) / 2;

			var pars = new ECParameters();
			pars.Curve = _curve;
			pars.Q = new ECPoint();
			pars.Q.X = argument.Extract(1, size);
			pars.Q.Y = argument.Extract(1 + size, size);

			// create the CSP
			_dsa = ECDsa.Create(pars);
		}
	}
}
