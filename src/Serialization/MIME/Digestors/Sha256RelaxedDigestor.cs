/*
 * Relaxed canonicalization digestor whose OpenHash supplies a new SHA-256 hash.
 */
using System.Security.Cryptography;
using Serialization.MIME.Abstract;

namespace Serialization.MIME.Digestors
{
	internal class Sha256RelaxedDigestor : RelaxedDigestor
	{
		public Sha256RelaxedDigestor(string key) : base(key)
		{ }

		protected override HashAlgorithm OpenHash()
		{
			return SHA256.Create();
		}
	}

}
