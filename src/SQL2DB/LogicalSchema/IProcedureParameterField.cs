namespace SQL2DB.LogicalSchema;

/// <summary>
/// A record field that stands for a procedure parameter.
/// </summary>
public interface IProcedureParameterField : IRecordField
{
	IParameter? Parameter { get; }
}
