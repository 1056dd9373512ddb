using System;

using SQL2DB.DataTypes.Abstract;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.DataTypes;

/// <summary>
/// VARCHAR: text of up to 8000 characters.
/// </summary>
public class VarcharDataType : VariableLengthDataType
{
	public override int MaximumAllowableLength => 8000;

	public override DataTypeIdentifier SerializeAsTypeID => DataTypeIdentifier.VARCHAR;

	public override Type GetRuntimeType() => typeof(string);
}
