using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionEventsTraceFlag"/> is used to enable diagnostics on
/// website controller generated, web log and session entries.
/// </summary>
[TraceFlag("p0008-17:events")]
public class WebSessionEventsTraceFlag : WebSessionTraceFlag
{ }
