namespace SQL2DB.LogicalSchema;

/// <summary>
/// An operator of an expression or condition.
/// </summary>
public interface IOperator
{
	/// <summary>
	/// The operator as SQL text that parses back to the same operator.
	/// </summary>
	string GetReparseableString();
}
