using System;

using SQL2DB.Interfaces;
using SQL2DB.Op.Load;

namespace SQL2DB.Op;

/// <summary>
/// Builds the instructions and parameter descriptions for client argument values.
/// </summary>
public static class InstructionFactory
{
	/// <summary>
	/// A null or DBNull value is loaded as null.
	/// </summary>
	public static Instruction CreateParameterLoadInstruction(object value)
	{
		if (null == value || value is DBNull) return new LoadNull();

		return new LoadConstant(value);
	}

	public static IParameterInfo CreateParameterInfo(string name, object value)
	{
		return new ParameterInfo(name, value is DBNull ? null : value);
	}
}
