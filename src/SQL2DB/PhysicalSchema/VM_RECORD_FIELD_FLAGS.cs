using System;

namespace SQL2DB.PhysicalSchema;

/// <summary>
/// What follows a field's data type in an encoded record layout.
/// </summary>
[Flags]
public enum VM_RECORD_FIELD_FLAGS
{
	None = 0,
	FieldLength = 1,
	MaximumLength = 2,
	FieldName = 4,
}
