using System;

namespace SQL2DB.DataTypes.Abstract;

/// <summary>
/// Base of the types whose values differ in length; they take no bytes in a record's fixed part.
/// </summary>
public abstract class VariableLengthDataType : DataType
{
	public override int FixedPartLength => 0;

	public override object ExtractRecordValue(byte[] data, int offset)
	{
		throw new NotSupportedException("E4241-10: a " + GetType().Name + " value is not part of the record's fixed part.");
	}
}
