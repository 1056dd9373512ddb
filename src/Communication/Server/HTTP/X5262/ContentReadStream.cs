using System;
using System.IO;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// Read-only stream over a request body of known length, read straight from the connection; it
/// ends after Content-Length bytes, so the next request's bytes stay on the connection.
/// </summary>

internal class ContentReadStream : Stream
{
	public ContentReadStream(HttpContext5262 context, int length)
	{
		_context	= context;
		_remaining	= length;
		_length		= length;
	}

	public override bool CanRead	=> true;
	public override bool CanSeek	=> false;
	public override bool CanWrite	=> false;
	public override long Length		=> _length;
	public override long Position	{ get => _length - _remaining; set => throw new NotSupportedException(); }

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (_remaining <= 0) return 0;

		var read = _context.IO.Read(buffer, offset, (int)Math.Min(count, _remaining));
		if (read == 0) throw new IOException("E5262-07: connection closed before the request content was complete.");

		_remaining -= read;
		return read;
	}

	public override void Flush() { }
	public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
	public override void SetLength(long value) => throw new NotSupportedException();

	private readonly HttpContext5262	_context;
	private readonly long				_length;
	private long						_remaining;
}
