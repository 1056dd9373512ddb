using System;

using SQL2DB.DataTypes.Abstract;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.DataTypes;

/// <summary>
/// DATETIME: the 64 bit binary form of a DateTime.
/// </summary>
public class DateTimeDataType : FixedLengthDataType
{
	public override int FixedPartLength => 8;

	public override DataTypeIdentifier SerializeAsTypeID => DataTypeIdentifier.DATETIME;

	public override Type GetRuntimeType() => typeof(DateTime);

	public override object ExtractRecordValue(byte[] data, int offset) => DateTime.FromBinary(BitConverter.ToInt64(data, offset));
}
