namespace SQL2DB.Op.Cursor;

/// <summary>
/// Opens the cursor of a table loop.
/// </summary>
public class CursorOpen : Instruction
{
}
