using Common;

namespace SQL2DB.Diagnostics;

/// <summary>
/// Severities of the VDB client's trace messages.
/// </summary>
public static class VdbTraceLevels
{
	public const LogSeverity VerboseClientClass = LogSeverity.Verbose;
	public const LogSeverity VerboseCodeEntry = LogSeverity.Trace;
}
