using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionItemTraceFlag"/> is used to enable diagnostics on
/// website controller generated item action entries.
/// </summary>
[TraceFlag("p0008-17:items")]
public class WebSessionItemTraceFlag : WebSessionTraceFlag
{ }
