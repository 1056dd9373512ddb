namespace SQL2DB.LogicalSchema;

/// <summary>
/// The ordered fields of a record.
/// </summary>
public interface IRecordLayout
{
	IRecordField[] Fields { get; }
}
