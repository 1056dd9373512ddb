namespace SQL2DB.LogicalSchema;

/// <summary>
/// A parameter of a procedure or statement.
/// </summary>
public interface IParameter
{
	string Name { get; }

	IDataType DataType { get; }
}
