namespace SQL2DB.LogicalSchema.Operators;

/// <summary>
/// The comparison less than.
/// </summary>
public class CompareLessOperator : IOperator
{
	public string GetReparseableString() => "<";

	public override string ToString() => GetReparseableString();
}
