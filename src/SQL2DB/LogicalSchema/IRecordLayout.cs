namespace SQL2DB.LogicalSchema;

/// <summary>
/// The ordered fields of a record. A record's data starts with a bitmap of one bit per field,
/// set when the field has a value.
/// </summary>
public interface IRecordLayout
{
	IRecordField[] Fields { get; }

	int BitmapSize { get; }

	bool GetBitmapBit(byte[] data, int index);
}
