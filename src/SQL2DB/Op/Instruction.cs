namespace SQL2DB.Op;

/// <summary>
/// Base of the engine's instructions: a command is a sequence of them.
/// </summary>
public abstract class Instruction
{
	public override string ToString() => GetType().Name;
}
