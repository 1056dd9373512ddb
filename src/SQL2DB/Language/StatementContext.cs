using System.Collections.Generic;

using SQL2DB.DataTypes.Abstract;
using SQL2DB.LogicalSchema;

namespace SQL2DB.Language;

/// <summary>
/// The state a statement is compiled in, handed to its parts as they allocate their variables.
/// </summary>
public class StatementContext
{
	private readonly List<IVariable> _variables = new List<IVariable>();

	/// <summary>
	/// Each variable gets the next slot of the statement.
	/// </summary>
	public IVariable AllocateVariable(DataType type)
	{
		var variable = new Variable(_variables.Count, type);
		_variables.Add(variable);
		return variable;
	}

	private class Variable : IVariable
	{
		public Variable(int index, DataType type)
		{
			Index = index;
			DataType = type;
		}

		public int Index { get; }

		public DataType DataType { get; }
	}
}
