using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// Write-only stream that sends every write to the connection as one chunk of the chunked transfer
/// coding: size in hex, CRLF, data, CRLF. A chunk of length zero ends the content.
/// </summary>

internal class ChunkedWriteStream : Stream
{
	public ChunkedWriteStream(HttpResponse5262 response)
	{
		_response = response;
	}

	public override bool CanRead	=> false;
	public override bool CanSeek	=> false;
	public override bool CanWrite	=> true;
	public override long Length		=> throw new NotSupportedException();
	public override long Position	{ get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

	/// <summary>
	/// Empty writes are dropped, since an empty chunk would end the content.
	/// </summary>
	public override void Write(byte[] buffer, int offset, int count)
	{
		if (0 < count)
		{
			EmitChunk(buffer, offset, count).GetAwaiter().GetResult();
		}
	}

	internal async Task EmitChunk(byte[] buffer, int offset, int count)
	{
		var io		= _response.C.IO;
		var size	= Encoding.ASCII.GetBytes(count.ToString("X") + "\r\n");

		await io.WriteAsync(size, 0, size.Length);
		await io.WriteAsync(buffer, offset, count);
		await io.WriteAsync(CRLF, 0, CRLF.Length);
	}

	public override void Flush()
		=> _response.C.IO?.Flush();

	public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
	public override void SetLength(long value) => throw new NotSupportedException();

	private static readonly byte[]	CRLF = { (byte)'\r', (byte)'\n' };

	private readonly HttpResponse5262	_response;
}
