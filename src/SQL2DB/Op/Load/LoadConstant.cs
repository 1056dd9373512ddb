namespace SQL2DB.Op.Load;

/// <summary>
/// Pushes a constant value.
/// </summary>
public class LoadConstant : Instruction
{
	public LoadConstant(object value)
	{
		Value = value;
	}

	public object Value { get; }

	public override string ToString() => base.ToString() + " " + Value;
}
