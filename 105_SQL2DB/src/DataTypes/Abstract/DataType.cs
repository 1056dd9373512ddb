using System;

using SQL2DB.LogicalSchema;

namespace SQL2DB.DataTypes.Abstract;

/// <summary>
/// Base of the data types.
/// </summary>
public abstract class DataType : IDataType
{
	public abstract int FixedPartLength { get; }

	public abstract Type GetRuntimeType();
}
