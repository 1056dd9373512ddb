using System;
using System.IO;

using SQL2DB.BlockDevices.Abstract;
using SQL2DB.BlockDevices.Data;

namespace SQL2DB.BlockDevices.Serialization;

/// <summary>
/// Writes and reads container records: a kind byte, the header length (Int32, kind byte
/// included), then the header's fields; a data block's bytes follow its header.
/// </summary>
public static class BlockSerializer
{
	private const byte StartingKind = 1, FileKind = 2, DataKind = 3, KeyKind = 4, VerificationKind = 5;

	public static void Serialize(Stream stream, BlockHeader header, byte[] data = null)
	{
		byte[] bytes;
		using (var ms = new MemoryStream())
		using (var w = new BinaryWriter(ms))
		{
			w.Write(KindOf(header));
			w.Write(0);
			switch (header)
			{
				case StartingBlock _:
					break;
				case FileHeader fh:
					w.Write(fh.FileIndex); w.Write(fh.FileName); w.Write((int)fh.Characteristic);
					break;
				case DataBlock db:
					w.Write(db.FileIndex); w.Write(db.LBA); w.Write(db.Length); w.Write(db.TS);
					break;
				case ProtectionKeyHeader kh:
					w.Write(kh.Method ?? ""); w.Write(kh.KeyIdentifier ?? ""); w.Write(kh.Cryptogram.Length); w.Write(kh.Cryptogram);
					break;
				case ProtectionVerificationHeader vh:
					w.Write(vh.Stage); w.Write(vh.Checksum);
					break;
			}
			w.Flush();
			bytes = ms.ToArray();
		}
		BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 1);

		header.CP = stream.Position;
		header.HeaderLength = bytes.Length;
		stream.Write(bytes, 0, bytes.Length);
		if (null != data)
		{
			stream.Write(data, 0, data.Length);
		}
	}

	/// <summary>
	/// Reads the record at the stream's position and leaves the stream just after its header.
	/// </summary>
	public static BlockHeader Deserialize(Stream stream)
	{
		var cp = stream.Position;
		var r = new BinaryReader(stream);
		var kind = r.ReadByte();
		var length = r.ReadInt32();
		BlockHeader header;
		switch (kind)
		{
			case StartingKind:
				header = new StartingBlock();
				break;
			case FileKind:
				header = new FileHeader(r.ReadInt32(), r.ReadString(), (DeviceKind)r.ReadInt32());
				break;
			case DataKind:
				header = new DataBlock { FileIndex = r.ReadInt32(), LBA = r.ReadInt64(), Length = r.ReadInt32(), TS = r.ReadInt32() };
				break;
			case KeyKind:
				header = new ProtectionKeyHeader(r.ReadString(), r.ReadString(), r.ReadBytes(r.ReadInt32()));
				break;
			case VerificationKind:
				header = new ProtectionVerificationHeader(r.ReadInt32(), r.ReadString());
				break;
			default:
				throw new InvalidDataException("E4193-31: BDCS record kind " + kind + " at " + cp.ToString("X8") + " was not known.");
		}
		header.CP = cp;
		header.HeaderLength = length;
		stream.Position = cp + length;
		return header;
	}

	private static byte KindOf(BlockHeader header)
	{
		return header switch
		{
			StartingBlock _ => StartingKind,
			FileHeader _ => FileKind,
			DataBlock _ => DataKind,
			ProtectionKeyHeader _ => KeyKind,
			ProtectionVerificationHeader _ => VerificationKind,
			_ => throw new NotSupportedException("E4193-32: BDCS record [" + header + "] was not supported."),
		};
	}
}
