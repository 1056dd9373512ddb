namespace SQL2DB.Op.Statements;

/// <summary>
/// Ends the transaction of the logical connection it runs in: commits it, or rolls it back.
/// </summary>
public class TransactionComplete : Instruction
{
	public TransactionComplete(bool commit)
	{
		Commit = commit;
	}

	public bool Commit { get; }

	public override string ToString() => base.ToString() + (Commit ? " COMMIT" : " ROLLBACK");
}
