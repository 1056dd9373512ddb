namespace SQL2DB.Engine;

/// <summary>
/// A connection inside an open engine; statements of one transaction share it.
/// </summary>
public class LogicalConnection
{
	public LogicalConnection(int id)
	{
		ID = id;
	}

	public int ID { get; }

	public override string ToString() => "LC" + ID;
}
