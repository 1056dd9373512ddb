using System;
using System.IO;

using Security.P4363;

namespace SQL2DB.BlockDevices.Protection;

/// <summary>
/// Encrypts what it writes to the container file and decrypts what it reads, at any position:
/// each 16-byte block of the file is XORed with the container key's encryption of its block
/// number. Positions and length are the file's own.
/// </summary>
public class ProtectedFileStream : Stream
{
	private const int BlockSize = 16;
	private readonly FileStream _file;
	private readonly IDatabaseKeyHandle _key;

	public ProtectedFileStream(FileStream file, IDatabaseKeyHandle key)
	{
		_file = file ?? throw new ArgumentNullException(nameof(file));
		_key = key ?? throw new ArgumentNullException(nameof(key));
	}

	public override bool CanRead => _file.CanRead;
	public override bool CanSeek => _file.CanSeek;
	public override bool CanWrite => _file.CanWrite;
	public override long Length => _file.Length;
	public override long Position { get => _file.Position; set => _file.Position = value; }

	public override void Flush() => _file.Flush();

	public override long Seek(long offset, SeekOrigin origin) => _file.Seek(offset, origin);

	public override void SetLength(long value) => _file.SetLength(value);

	public override int Read(byte[] buffer, int offset, int count)
	{
		var position = _file.Position;
		var n = _file.Read(buffer, offset, count);
		Transform(position, buffer, offset, n);
		return n;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		var copy = new byte[count];
		Array.Copy(buffer, offset, copy, 0, count);
		Transform(_file.Position, copy, 0, count);
		_file.Write(copy, 0, count);
	}

	private void Transform(long position, byte[] buffer, int offset, int count)
	{
		var zeros = new byte[BlockSize];
		var pad = new byte[BlockSize];
		long block = -1;
		for (int i = 0; i < count; i++)
		{
			var p = position + i;
			if (p / BlockSize != block)
			{
				block = p / BlockSize;
				var counter = new byte[BlockSize];
				BitConverter.GetBytes(block).CopyTo(counter, 0);
				using (var encryptor = _key.CreateEncryptor(counter))
				{
					encryptor.TransformBlock(zeros, 0, BlockSize, pad, 0);
				}
			}
			buffer[offset + i] ^= pad[p % BlockSize];
		}
	}
}
