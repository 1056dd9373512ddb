using SQL2DB.LogicalSchema;

namespace SQL2DB.Language.Statements.Abstract;

/// <summary>
/// Base of the statements that read or change rows. A quantified statement (EXISTS, ANY, ALL)
/// delivers its outcome in QuantificationResult instead of rows.
/// </summary>
public abstract class DataStatement : Bucket
{
	public bool IsQuantified { get; set; }

	public IVariable? QuantificationResult { get; set; }
}
