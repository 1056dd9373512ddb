using System.Collections.Generic;
using System.Security.Cryptography;

namespace Serialization.MIME.Abstract
{
	/// <summary>
	/// Hashes the canonical form of a message for a DKIM signature (RFC 4871): the derived classes
	/// canonicalize headers and body, and the hash comes from OpenHash.
	/// </summary>
	internal abstract class Digestor
	{
		protected static readonly byte[] CRLF = new byte[] { 0x0D, 0x0A };

		private HashAlgorithm _hash;

		public readonly string Key;

		/// <summary>
		/// True while the body is digested, so an unfinished body is closed with a line end.
		/// </summary>
		public bool WantBody { get; set; } = true;

		protected Digestor(string key)
		{
			Key = key;
		}

		protected abstract HashAlgorithm OpenHash();

		public abstract void WriteHeaders(IEnumerable<IMimeHeader> headers);

		public abstract void Write(byte[] buffer, int offset, int length);

		protected virtual void OnBeforeGetValue()
		{
		}

		protected void WriteToBeDigested(byte[] buffer, int offset, int length)
		{
			if (_hash == null) _hash = OpenHash();
			_hash.TransformBlock(buffer, offset, length, null, 0);
		}

		/// <summary>
		/// Ends the digest and returns the hash of everything written.
		/// </summary>
		public byte[] GetValue()
		{
			OnBeforeGetValue();
			if (_hash == null) _hash = OpenHash();
			_hash.TransformFinalBlock(new byte[0], 0, 0);
			return _hash.Hash;
		}
	}
}
