namespace SQL2DB.BlockDevices.Serialization;

/// <summary>
/// A record of the container file. CP is where its header starts in the container stream and
/// HeaderLength how many bytes the header takes; both are set when it is written or read.
/// </summary>
public abstract class BlockHeader
{
	public long CP { get; set; }

	public int HeaderLength { get; set; }

	public override string ToString() => GetType().Name;
}

/// <summary>
/// A mark at the start of a container file.
/// </summary>
public class StartingBlock : BlockHeader
{
}

/// <summary>
/// Makes a file of the container permanent: its index, name and characteristic.
/// </summary>
public class FileHeader : BlockHeader
{
	public FileHeader(int fileindex, string filename, Abstract.DeviceKind character)
	{
		FileIndex = fileindex;
		FileName = filename;
		Characteristic = character;
	}

	public int FileIndex { get; }

	public string FileName { get; }

	public Abstract.DeviceKind Characteristic { get; }

	public override string ToString() => base.ToString() + " #" + FileIndex + " " + FileName + " " + Characteristic;
}

/// <summary>
/// The container key, encrypted for the credential of one key identifier.
/// </summary>
public class ProtectionKeyHeader : BlockHeader
{
	public ProtectionKeyHeader(string method, string keyidentifier, byte[] cryptogram)
	{
		Method = method;
		KeyIdentifier = keyidentifier;
		Cryptogram = cryptogram;
	}

	public string Method { get; }

	public string KeyIdentifier { get; }

	public byte[] Cryptogram { get; }

	public override string ToString() => base.ToString() + " " + Method + " " + KeyIdentifier;
}

/// <summary>
/// The checksum of the container key: stage 1 is written plain, before the protected section,
/// stage 2 as its first record, so reading it back proves the key decrypts the section.
/// </summary>
public class ProtectionVerificationHeader : BlockHeader
{
	public ProtectionVerificationHeader(int stage, string checksum)
	{
		Stage = stage;
		Checksum = checksum;
	}

	public int Stage { get; }

	public string Checksum { get; }

	public override string ToString() => base.ToString() + " " + Stage;
}
