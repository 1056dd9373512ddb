using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionDatabaseTraceFlag"/> is used to enable diagnostics on
/// website controller generated, web log and session entries.
/// </summary>
[TraceFlag("p0008-17:database")]
public class WebSessionDatabaseTraceFlag : WebSessionTraceFlag
{ }
