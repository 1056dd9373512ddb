namespace SQL2DB.PhysicalSchema;

/// <summary>
/// The header of an encoded schema object: what kind of object follows.
/// </summary>
public enum SchemaSyntaxIdentifier
{
	RecordLayout = 8,
}
