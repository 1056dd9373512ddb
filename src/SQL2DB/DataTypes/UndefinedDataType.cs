using System;

using SQL2DB.DataTypes.Abstract;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.DataTypes;

/// <summary>
/// The type of an expression whose type is not known, for example COALESCE; it cannot be stored.
/// </summary>
public class UndefinedDataType : DataType
{
	public override int FixedPartLength => 0;

	public override DataTypeIdentifier SerializeAsTypeID => DataTypeIdentifier.Undefined;

	public override Type GetRuntimeType() => typeof(object);

	public override object ExtractRecordValue(byte[] data, int offset)
	{
		throw new NotSupportedException("E4241-11: a value of undefined type cannot be read.");
	}
}
