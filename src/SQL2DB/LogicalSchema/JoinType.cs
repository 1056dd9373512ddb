namespace SQL2DB.LogicalSchema;

/// <summary>
/// How a table is joined to the tables before it.
/// </summary>
public enum JoinType
{
	Inner,
	Outer,
}
