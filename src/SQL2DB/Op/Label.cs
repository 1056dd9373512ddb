namespace SQL2DB.Op;

/// <summary>
/// A branch target in a command's instructions.
/// </summary>
public class Label
{
}
