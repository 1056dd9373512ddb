namespace SQL2DB.LogicalSchema.Operators;

/// <summary>
/// The comparison equal.
/// </summary>
public class CompareEqualOperator : IOperator
{
	public string GetReparseableString() => "=";

	public override string ToString() => GetReparseableString();
}
