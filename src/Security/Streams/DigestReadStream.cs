using System;
using System.IO;
using System.Security.Cryptography;

namespace Security.Streams
{
	/// <summary>
	/// Read-only stream that computes a digest over every byte read from the source.
	/// </summary>
	public class DigestReadStream : Stream
	{
		private readonly Stream _source;
		private readonly HashAlgorithm _algorithm;
		private byte[] _digest;
		private long _length;

		public DigestReadStream(Stream source, HashAlgorithm algorithm)
		{
			_source = source;
			_algorithm = algorithm;
		}

		/// <summary>
		/// Completes the digest over the bytes read so far.
		/// </summary>
		public byte[] GetDigest()
		{
			if (_digest == null)
			{
				_algorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
				_digest = _algorithm.Hash;
			}
			return _digest;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_digest != null) throw new InvalidOperationException("digest already completed.");
			int n = _source.Read(buffer, offset, count);
			_algorithm.TransformBlock(buffer, offset, n, null, 0);
			_length += n;
			return n;
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		public override long Length => _source.Length;
		public override long Position { get => _length; set => throw new NotSupportedException(); }
		public override void Flush() { }
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing) _algorithm.Dispose();
			base.Dispose(disposing);
		}
	}
}
