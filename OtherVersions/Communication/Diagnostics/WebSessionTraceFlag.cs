using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionTraceFlag"/> is used to enable diagnostics on website
/// controller generated, web log and session entries.
/// </summary>
[TraceFlag("p2512-16")]
public class WebSessionTraceFlag
{ }
