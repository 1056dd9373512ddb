namespace SQL2DB.Parser;

/// <summary>
/// Options of parsing and compiling statement text.
/// </summary>
public class SQLParserOptions
{
	public bool EnableQueryPlan { get; set; }

	public string SourceFileURI { get; set; }
}
