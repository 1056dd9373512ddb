namespace SQL2DB.Interfaces;

/// <summary>
/// A named argument value handed to code generation.
/// </summary>
public interface IParameterInfo
{
	string Name { get; }

	object Value { get; }
}
