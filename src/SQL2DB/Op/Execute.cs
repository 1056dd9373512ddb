namespace SQL2DB.Op;

/// <summary>
/// Instructions that call procedures.
/// </summary>
public static class Execute
{
	/// <summary>
	/// Calls a procedure with the arguments the instructions before it loaded, and drops its
	/// result.
	/// </summary>
	public class ExecuteNoResult : Instruction
	{
		public ExecuteNoResult(string procedure, int argumentcount)
		{
			Procedure = procedure;
			ArgumentCount = argumentcount;
		}

		public string Procedure { get; }

		public int ArgumentCount { get; }

		public override string ToString() => base.ToString() + " " + Procedure + " (" + ArgumentCount + ")";
	}
}
