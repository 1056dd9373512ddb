using SQL2DB.Interfaces;

namespace SQL2DB.Op;

/// <summary>
/// A named argument value for code generation.
/// </summary>
public class ParameterInfo : IParameterInfo
{
	public ParameterInfo(string name, object value)
	{
		Name = name;
		Value = value;
	}

	public string Name { get; }

	public object Value { get; }

	public override string ToString() => Name + "=" + Value;
}
