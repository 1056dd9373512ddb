/*
 * Maps each built-in function identifier to the data type of its result, so expressions that call
 * these functions can be typed.
 */
using System;
using Common;
using SQL2DB.DataTypes.Abstract;
using SQL2DB.Factory;

namespace SQL2DB.PhysicalSchema;

internal static class FunctionIdentifierExtension
{
	public static DataType GetReturnType(this FunctionIdentifier id)
	{
		switch (id)
		{
			case FunctionIdentifier.GETUTCDATE:
				return DataTypeFactory.Create(DataTypeIdentifier.DATETIME);

			case FunctionIdentifier.DATALENGTH:
			case FunctionIdentifier.LEN:
				return DataTypeFactory.Create(DataTypeIdentifier.INT);

			case FunctionIdentifier._GET_IDENTITY:
				return DataTypeFactory.Create(DataTypeIdentifier.INT);

			case FunctionIdentifier._GET_ROWCOUNT:
			case FunctionIdentifier._GET_TRANCOUNT:
				return DataTypeFactory.Create(DataTypeIdentifier.INT);

			// COALESCE is the one listed function with no concrete result type, so it yields an
			// undefined type instead of throwing.
			case FunctionIdentifier.COALESCE:
				return new DataTypes.UndefinedDataType();

			case FunctionIdentifier.SUBSTRING:
				return DataTypeFactory.Create(DataTypeIdentifier.VARCHAR);
		}

		// Any identifier not listed above ends here and fails with a NotSupportedException.
		throw new NotSupportedException("E2138-11: no return type defined for function " + id.ToString().Quote() + ".");
	}
}
