namespace SQL2DB.Interfaces;

/// <summary>
/// Options of one execute call: the logical connection to run in (none for the default one) and
/// the source file the statement came from.
/// </summary>
public class EngineExecuteOptions
{
	public object LogicalConnection { get; set; }

	public string SourceFileURI { get; set; }
}
