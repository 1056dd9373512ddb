using System;

using SQL2DB.LogicalSchema;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.DataTypes.Abstract;

/// <summary>
/// Base of the data types.
/// </summary>
public abstract class DataType : IDataType
{
	public abstract int FixedPartLength { get; }

	public abstract DataTypeIdentifier SerializeAsTypeID { get; }

	/// <summary>
	/// The declared maximum length; 0 when none was declared.
	/// </summary>
	public int MaximumLength { get; private set; }

	/// <summary>
	/// The largest length the type allows.
	/// </summary>
	public virtual int MaximumAllowableLength => FixedPartLength;

	public abstract Type GetRuntimeType();

	public void SetMaximumLength(int length)
	{
		MaximumLength = length;
	}

	/// <summary>
	/// Reads the value stored at offset of a record's data.
	/// </summary>
	public abstract object ExtractRecordValue(byte[] data, int offset);
}
