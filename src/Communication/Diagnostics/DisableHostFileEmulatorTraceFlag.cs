using Common;

#pragma warning disable CA1812
namespace Communication.Diagnostics;

/// <summary>
/// <see cref="DisableHostFileEmulatorTraceFlag"/> is used to enable
/// diagnostics whether the host file emulator should be disabled or not.
/// </summary>
[TraceFlag("p2711-29")]
public class DisableHostFileEmulatorTraceFlag
{ }
