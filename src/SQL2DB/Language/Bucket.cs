using SQL2DB.DataTypes;
using SQL2DB.DataTypes.Abstract;

namespace SQL2DB.Language;

/// <summary>
/// Base of the statement's parts (expressions, conditions, plan steps). A part that needs
/// variables of its own allocates them by overriding AllocateVariables and calling the base.
/// </summary>
public abstract class Bucket
{
	/// <summary>
	/// Whether the part's value is fixed for the current row: a literal, or an expression of
	/// columns whose tables are already placed in the plan.
	/// </summary>
	public virtual bool IsConstant => false;

	/// <summary>
	/// The type of the part's value; undefined unless the part knows it.
	/// </summary>
	public virtual DataType BucketDataType => new UndefinedDataType();

	public virtual void AllocateVariables(StatementContext context)
	{
	}

	/// <summary>
	/// The part as SQL text that parses back to the same part.
	/// </summary>
	public virtual string GetReparseableString() => ToString();

	public string ToSQL() => GetReparseableString();
}
