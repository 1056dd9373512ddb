using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionVerboseTraceFlag"/> is used to enable diagnostics on
/// website controller generated, web verbose entries.
/// </summary>
[TraceFlag("p0008-17:verbose")]
public class WebSessionVerboseTraceFlag : WebSessionTraceFlag
{ }
