using System;
using System.IO;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// The output stream a handler gets: writes pass on to the response's body or chunk stream, and
/// disposing it leaves that stream open for the response to finish.
/// </summary>

internal class ContentWriteStream : Stream
{
	public ContentWriteStream(Stream inner)
	{
		_inner = inner;
	}

	public override bool CanRead	=> false;
	public override bool CanSeek	=> false;
	public override bool CanWrite	=> true;
	public override long Length		=> throw new NotSupportedException();
	public override long Position	{ get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

	public override void Write(byte[] buffer, int offset, int count)
		=> _inner.Write(buffer, offset, count);

	public override void Flush()
		=> _inner.Flush();

	public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
	public override void SetLength(long value) => throw new NotSupportedException();

	private readonly Stream _inner;
}
