using System;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// A column or parameter type as the record layouts and readers see it.
/// </summary>
public interface IDataType
{
	/// <summary>
	/// The bytes the type takes in the fixed length part of a record; 0 for variable sized types.
	/// </summary>
	int FixedPartLength { get; }

	Type GetRuntimeType();

	/// <summary>
	/// Reads the value stored at offset of a record's data.
	/// </summary>
	object ExtractRecordValue(byte[] data, int offset);
}
