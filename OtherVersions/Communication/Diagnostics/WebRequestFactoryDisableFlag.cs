using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// class to <see cref="WebRequestFactoryDisableFlag"/> enables track
/// diagnostics web request factory.
/// </summary>
[TraceFlag("t5326-18")]
public class WebRequestFactoryDisableFlag
{ }
