namespace SQL2DB.PhysicalSchema;

/// <summary>
/// The built-in functions; those starting with an underscore read the engine's session state.
/// </summary>
public enum FunctionIdentifier
{
	GETUTCDATE,
	DATALENGTH,
	LEN,
	SUBSTRING,
	COALESCE,
	_GET_IDENTITY,
	_GET_ROWCOUNT,
	_GET_TRANCOUNT,
}
