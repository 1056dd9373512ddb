namespace SQL2DB.LogicalSchema;

/// <summary>
/// A record field that stands for a table column.
/// </summary>
public interface ITableRecordField : IRecordField
{
	IColumnDefinition? Column { get; }
}
