namespace SQL2DB.LogicalSchema;

/// <summary>
/// A parameter of a procedure or statement.
/// </summary>
public interface IParameter
{
	string Name { get; }

	IDataType DataType { get; }

	/// <summary>
	/// The value used when no argument is given; null when the parameter is required.
	/// </summary>
	object DefaultValue { get; }
}
