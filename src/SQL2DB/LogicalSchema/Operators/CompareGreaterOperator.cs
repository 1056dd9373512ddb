namespace SQL2DB.LogicalSchema.Operators;

/// <summary>
/// The comparison greater than.
/// </summary>
public class CompareGreaterOperator : IOperator
{
	public string GetReparseableString() => ">";

	public override string ToString() => GetReparseableString();
}
