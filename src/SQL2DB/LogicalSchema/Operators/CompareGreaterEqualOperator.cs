namespace SQL2DB.LogicalSchema.Operators;

/// <summary>
/// The comparison greater than or equal.
/// </summary>
public class CompareGreaterEqualOperator : IOperator
{
	public string GetReparseableString() => ">=";

	public override string ToString() => GetReparseableString();
}
