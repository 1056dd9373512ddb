namespace SQL2DB.Diagnostics;

/// <summary>
/// Status codes shared with the engine library; block device callbacks return them to it.
/// </summary>
public enum DB_STATUS
{
	SUCCESS = 0,
	E_DB_ACTION_EXCEPTION,
	E_BD_ACTION_UNSUPPORTED,
	E_BD_CONTAINER_NOT_FOUND,
	E_DATA_FIELD_INDEX_INVALID,
	E_DATA_RECORD_NONE,
	E_PARAMETER_ALREADY,
	E_PARAMETER_NAME_ALREADY,
	E_PARAMETER_NAME_REQUIRED,
	E_PARAMETER_OBJECT_REQUIRED,
}
