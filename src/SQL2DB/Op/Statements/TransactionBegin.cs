namespace SQL2DB.Op.Statements;

/// <summary>
/// Begins a transaction on the logical connection it runs in.
/// </summary>
public class TransactionBegin : Instruction
{
}
