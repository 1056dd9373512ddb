using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionStateTraceFlag"/> is used to enable diagnostics on
/// website controller generated, web session entries.
/// </summary>
[TraceFlag("p0008-17:state")]
public class WebSessionStateTraceFlag : WebSessionTraceFlag
{ }
