namespace SQL2DB.LogicalSchema;

/// <summary>
/// A column of a table.
/// </summary>
public interface IColumnDefinition
{
	string Name { get; }

	bool IsNullable { get; }

	IDataType DataType { get; }
}
