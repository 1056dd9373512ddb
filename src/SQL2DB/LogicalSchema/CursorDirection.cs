namespace SQL2DB.LogicalSchema;

/// <summary>
/// The direction a cursor runs along an index; Undetermined until a condition or ordering fixes it.
/// </summary>
public enum CursorDirection
{
	Undetermined,
	Forward,
	Reverse,
}
