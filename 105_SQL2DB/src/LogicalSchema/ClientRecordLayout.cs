namespace SQL2DB.LogicalSchema;

/// <summary>
/// Base of the record layouts: the fields are asked of the derived layout once, on first use.
/// </summary>
public abstract class ClientRecordLayout : IRecordLayout
{
	private IRecordField[]? _fields;

	public int ID { get; set; }

	public IRecordField[] Fields => _fields ??= ValidateFields();

	protected abstract IRecordField[] ValidateFields();
}
