/*
 * Exposes a POP3 message body as a forward-only, read-only Stream. Each Read is handed to the
 * owning client through IPop3ClientToStream, together with this instance. Seeking, writing,
 * flushing, Length and Position all throw NotSupportedException.
 */
using System;
using System.IO;
using Communication.Client.POP3.Abstract;

namespace Communication.Client.POP3
{
	public class Pop3ClientReadStream : Stream
	{
		private readonly IPop3ClientToStream _parent;
		internal Pop3ClientReadStream(IPop3ClientToStream parent)
		{
			_parent = parent;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
			throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// The count returned is whatever the client's ReadContent reports; the stream keeps no
			// buffer or position of its own.
			return _parent.ReadContent(this, buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
