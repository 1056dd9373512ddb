namespace SQL2DB.Op.Load;

/// <summary>
/// Pushes a null value.
/// </summary>
public class LoadNull : Instruction
{
}
