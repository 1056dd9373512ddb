using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// Read-only stream that decodes a chunked request body from the connection: size line in hex,
/// data, CRLF, until the chunk of length zero and the trailer's blank line. Size and trailer lines
/// are read byte by byte, so nothing past the body is taken from the connection.
/// </summary>

internal class ChunkedReadStream : Stream
{
	public ChunkedReadStream(Stream io)
	{
		_io = io;
	}

	public override bool CanRead	=> true;
	public override bool CanSeek	=> false;
	public override bool CanWrite	=> false;
	public override long Length		=> throw new NotSupportedException();
	public override long Position	{ get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (_ended || count == 0) return 0;

		if (_remaining == 0)
		{
			// Chunk extensions after ';' are ignored.
			var line = ReadLine().Split(';')[0].Trim();
			if (!long.TryParse(line, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _remaining) || _remaining < 0)
				throw new IOException("E5262-08: chunk size " + line + " malformed.");

			if (_remaining == 0)
			{
				// Trailer lines up to the blank line end the body.
				while (ReadLine().Length != 0) { }
				_ended = true;
				return 0;
			}
		}

		var read = _io.Read(buffer, offset, (int)Math.Min(count, _remaining));
		if (read == 0) throw new IOException("E5262-09: connection closed within a chunk.");

		_remaining -= read;
		if (_remaining == 0) ReadLine();	// CRLF after the chunk's data

		return read;
	}

	private string ReadLine()
	{
		var line = new StringBuilder();
		int b;
		while ((b = _io.ReadByte()) != '\n')
		{
			if (b < 0) throw new IOException("E5262-10: connection closed within a chunk header.");
			if (b != '\r') line.Append((char)b);
		}
		return line.ToString();
	}

	public override void Flush() { }
	public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
	public override void SetLength(long value) => throw new NotSupportedException();

	private readonly Stream	_io;
	private long			_remaining;
	private bool			_ended;
}
