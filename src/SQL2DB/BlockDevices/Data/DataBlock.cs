using SQL2DB.BlockDevices.Serialization;

namespace SQL2DB.BlockDevices.Data;

/// <summary>
/// Length bytes of file FileIndex at LBA, stored just after this header. TS orders blocks that
/// cover the same range: the higher one is the later write.
/// </summary>
public class DataBlock : BlockHeader
{
	public int FileIndex { get; set; }

	public long LBA { get; set; }

	public int Length { get; set; }

	public int TS { get; set; }

	public long LBALimit => LBA + Length;

	public override string ToString() => base.ToString() + " #" + FileIndex + " " + LBA.ToString("X8") + "+" + Length.ToString("X6") + " @" + TS;
}
