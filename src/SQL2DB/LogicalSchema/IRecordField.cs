namespace SQL2DB.LogicalSchema;

/// <summary>
/// One field of a record layout.
/// </summary>
public interface IRecordField
{
	string Name { get; }

	IDataType? DataType { get; }

	int Length { get; }
}
