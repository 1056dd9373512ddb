namespace SQL2DB.Diagnostics;

/// <summary>
/// A client parameter or parameter collection was used wrongly.
/// </summary>
public class VdbParameterException : StatusException
{
	public VdbParameterException(DB_STATUS status, string message) : base(status, message)
	{
	}
}
