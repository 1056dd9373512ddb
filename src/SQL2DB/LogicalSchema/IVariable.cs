using SQL2DB.DataTypes.Abstract;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// A variable a statement allocates, by its slot in the statement.
/// </summary>
public interface IVariable
{
	int Index { get; }

	DataType DataType { get; }
}
