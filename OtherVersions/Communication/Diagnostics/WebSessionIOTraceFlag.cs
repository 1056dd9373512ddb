using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionIOTraceFlag"/> is used to enable diagnostics on
/// website controller generated IO entry.
/// </summary>
[TraceFlag("p1022-16:IO")]
public class WebSessionIOTraceFlag : WebSessionTraceFlag
{ }
