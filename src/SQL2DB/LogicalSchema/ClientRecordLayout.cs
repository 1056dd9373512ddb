namespace SQL2DB.LogicalSchema;

/// <summary>
/// Base of the record layouts: the fields are asked of the derived layout once, on first use.
/// </summary>
public abstract class ClientRecordLayout : IRecordLayout
{
	private IRecordField[]? _fields;

	public int ID { get; set; }

	public IRecordField[] Fields => _fields ??= ValidateFields();

	/// <summary>
	/// One bit per field, rounded up to whole bytes.
	/// </summary>
	public int BitmapSize => (Fields.Length + 7) / 8;

	/// <summary>
	/// Field i is bit i % 8 of byte i / 8, lowest bit first.
	/// </summary>
	public bool GetBitmapBit(byte[] data, int index) => (data[index / 8] & (1 << (index % 8))) != 0;

	protected abstract IRecordField[] ValidateFields();
}
