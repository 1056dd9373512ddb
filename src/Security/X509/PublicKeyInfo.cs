using System;
using System.Security.Cryptography;

using Common;

using Serialization.BER;
using Security.Converters;
using Security.Methods;
using Security.Methods.Asymmetric;
using Security.X500;
using Security.X509;
using Security.Exceptions;

namespace Security.X509
{
	/// <summary>
	/// The format of the SubjectPublicKeyInfo section of an X.509 certificate.
	/// </summary>
	public abstract class PublicKeyInfo
	{
		public abstract AsymmetricMethod Algorithm { get; }
		public abstract AsymmetricAlgorithm Key { get; }
		protected abstract BERNode EncodePublicKey();

		/// <summary>
		/// A standard unique public key identifier.
		/// </summary>
		public byte[] KeyID {
			// SHA-1 over the whole DER SubjectPublicKeyInfo, so the 20 bytes include algorithm
			// parameters such as the EC curve, not just the key bits.
			get {
				// because encoding is deterministic for a given node, this should always
				// hash to the same value...
				return ToNode().GetOuterBytes().ToSHA1();
			}
		}

		/// <summary>
		/// Used internally to store the AlgorithmClass in use.
		/// </summary>
		/// <value>The algorithm class.</value>
		protected ObjectIdentifier AlgorithmClass { get; private set; }

		/// <summary>
		/// Loads the specified public key info instance from a node.
		/// </summary>
		/// <returns>The load.</returns>
		/// <param name="outernode">Node holding the SubjectPublicKeyInfo.</param>
		public static PublicKeyInfo Load(BERNode outernode)
		{
			BERNode algidEnclosure, keyEnclosure;
			PublicKeyInfo rv = null;

			// node structure must conform to standard
			algidEnclosure = outernode.Nodes[0];
			ObjectIdentifier alg;
			byte[] arg = outernode.Nodes[1].GetBitString();

			alg = algidEnclosure.Nodes[0].GetObjectIdentifier();
			// The optional parameters element. For EC it carries the named-curve OID; RSA ignores
			// it.
			keyEnclosure = algidEnclosure.Nodes.Count > 1 ? algidEnclosure.Nodes[1] : null;

			if (alg == ObjectIdentifiers.RSA) {
				rv = new RSAPublicKeyInfo(arg);
			}

			else if (alg == ObjectIdentifiers.EC) {
				// need to extract the EC param object
				ObjectIdentifier curveid = keyEnclosure.GetObjectIdentifier();

				if (curveid != null) {
					rv = new ECPublicKeyInfo(curveid, arg);
				}

				else {
					throw new ArgumentException("E4761-10: expected ECC curve parameter.");
				}
			}

			else {
				throw new SecurityUnsupportedException("E2398-19: X509 unsupported algorithm, identifier " + outernode.Nodes[0].ToPrettyString() + ".");
			}

			// Set on every instance returned here. Instances built by CreateFromAlgorithm or
			// constructors leave it unset.
			rv.AlgorithmClass = alg;
			return rv;
		}

		/// <summary>Method creates a new instance from the asymmetric algorithm described.</summary>
		/// <returns>The public key from algorithm.</returns>
		/// <param name="asyalg">Asyalg.</param>
		public static PublicKeyInfo CreateFromAlgorithm(AsymmetricAlgorithm asyalg)
		{
			PublicKeyInfo rv;

			// Only RSA keys can be wrapped; EC keys are read by Load but cannot be created from an
			// algorithm here.
			if (asyalg is RSA rsa) {
				rv = new RSAPublicKeyInfo(rsa);
			}

			else {
				throw new NotSupportedException($"R4578-06: algorithm [{asyalg}] was not supported.");
			}


			return rv;
		}

		public PublicKeyInfo()
		{
		}

		/// <summary>
		/// Converts the key information into a DER-Encoded public key structure containing all to decode it.
		/// </summary>
		/// <returns>The node.</returns>
		public BERNode ToNode()
		{
			BERNode rv;
			BERNode algNode = EncodeAlgorithmID();
			BERNode keyNode = EncodePublicKey();

			// SubjectPublicKeyInfo order: AlgorithmIdentifier first, then the key BIT STRING.
			rv = BERNode.CreateSequence(algNode, keyNode);
			return rv;
		}

		// default handling is for algorithms with no extended arguments.
		protected virtual BERNode EncodeAlgorithmID()
		{
			return new AlgorithmConverter().ConvertToAlgorithmIdentifier(this.Algorithm);
		}
	}
}
