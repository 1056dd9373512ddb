using System;

using SQL2DB.DataTypes.Abstract;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.DataTypes;

/// <summary>
/// INT: a 32 bit integer, low byte first.
/// </summary>
public class IntDataType : FixedLengthDataType
{
	public override int FixedPartLength => 4;

	public override DataTypeIdentifier SerializeAsTypeID => DataTypeIdentifier.INT;

	public override Type GetRuntimeType() => typeof(int);

	public override object ExtractRecordValue(byte[] data, int offset) => BitConverter.ToInt32(data, offset);
}
