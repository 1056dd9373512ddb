using System;
using System.IO;
using System.Security.Cryptography;

namespace Security.Streams
{
	/// <summary>
	/// Write-only stream that computes a digest over every byte written and passes the bytes on
	/// to the destination, when one is given.
	/// </summary>
	public class DigestWriteStream : Stream
	{
		private readonly Stream _destination;
		private readonly HashAlgorithm _algorithm;
		private byte[] _digest;
		private long _length;

		public DigestWriteStream(Stream destination, HashAlgorithm algorithm)
		{
			_destination = destination;
			_algorithm = algorithm;
		}

		/// <summary>
		/// Completes the digest; bytes written afterwards are refused.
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

		public long GetComputedLength() => _length;

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_digest != null) throw new InvalidOperationException("digest already completed.");
			_algorithm.TransformBlock(buffer, offset, count, null, 0);
			_length += count;
			_destination?.Write(buffer, offset, count);
		}

		public override void Flush() => _destination?.Flush();

		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => _length;
		public override long Position { get => _length; set => throw new NotSupportedException(); }
		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing) _algorithm.Dispose();
			base.Dispose(disposing);
		}
	}
}
