using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="WebSessionLifeCycleTraceFlag"/> is used to enable diagnostics
/// for controller lifecycle actions.
/// </summary>
[TraceFlag("p0008-17:lifecycle")]
public class WebSessionLifeCycleTraceFlag : WebSessionTraceFlag
{ }
