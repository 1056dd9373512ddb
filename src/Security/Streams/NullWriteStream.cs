using System;
using System.IO;

namespace Security.Streams
{
	/// <summary>
	/// Write-only stream that discards every byte written and counts them.
	/// </summary>
	public class NullWriteStream : Stream
	{
		/// <summary>
		/// A shared instance, for callers that only drain a stream.
		/// </summary>
		public static NullWriteStream Instance { get; } = new NullWriteStream();

		private long _length;

		public override void Write(byte[] buffer, int offset, int count) => _length += count;

		public override void Flush() { }

		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => _length;
		public override long Position { get => _length; set => throw new NotSupportedException(); }
		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
