using System;

using Common;

using SQL2DB.DataTypes;
using SQL2DB.DataTypes.Abstract;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.Factory;

/// <summary>
/// Creates a new data type for an identifier; each call gives its own instance, so a maximum
/// length set on one does not change another.
/// </summary>
public static class DataTypeFactory
{
	public static DataType Create(DataTypeIdentifier id)
	{
		switch (id)
		{
			case DataTypeIdentifier.INT:
				return new IntDataType();
			case DataTypeIdentifier.DATETIME:
				return new DateTimeDataType();
			case DataTypeIdentifier.VARCHAR:
				return new VarcharDataType();
		}
		throw new NotSupportedException("E4241-12: data type " + id.ToString().Quote() + " not supported.");
	}
}
