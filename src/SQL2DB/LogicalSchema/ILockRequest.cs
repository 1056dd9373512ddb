namespace SQL2DB.LogicalSchema;

/// <summary>
/// A lock a statement takes: on the database, a schema, or a table of a schema.
/// </summary>
public interface ILockRequest
{
	LOCK_TYPE LockType { get; }

	LOCK_MODE LockMode { get; }

	int SchemaID { get; }

	int TableID { get; }
}

/// <summary>
/// What a lock covers; the value takes four bits of the encoded request.
/// </summary>
public enum LOCK_TYPE
{
	LockDatabase = 0,
	LockSchema = 1,
	LockTable = 2,
}

/// <summary>
/// Whether a lock shares reading or holds writing.
/// </summary>
public enum LOCK_MODE
{
	LockRead = 0,
	LockWrite = 1,
}
