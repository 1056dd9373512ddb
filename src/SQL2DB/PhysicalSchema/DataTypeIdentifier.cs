namespace SQL2DB.PhysicalSchema;

/// <summary>
/// The data types as a record layout encodes them.
/// </summary>
public enum DataTypeIdentifier
{
	Undefined,
	INT,
	DATETIME,
	VARCHAR,
}
