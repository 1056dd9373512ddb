namespace SQL2DB.LogicalSchema.Operators;

/// <summary>
/// The comparison less than or equal.
/// </summary>
public class CompareLessEqualOperator : IOperator
{
	public string GetReparseableString() => "<=";

	public override string ToString() => GetReparseableString();
}
