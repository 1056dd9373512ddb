/*
 * Platform configuration keys, configuration store kinds and platform property name constants.
 */
namespace QUASADEX.Commands.Platform.Specifiers
{

public enum PlatformConfigurationKeys
{
    TrustRoot                     = 0,
    InitialTrustList              = 1,
    NetworkTransvalidationOptions = 2,
    PortAllocations               = 3
}

/// <summary>
/// Unspecified is the zero default; File, Registry and Machine are 1 to 3.
/// </summary>
public enum PlatformConfigurationStore
{
    Unspecified = 0,
    File        = 1,
    Registry    = 2,
    Machine     = 3
}

/// <summary>
/// Each constant's value equals its own name, so nameof on a member gives the same string.
/// </summary>
public static class PlatformPropertyNames
{
    public const string ProgramVersion   = "ProgramVersion";
    public const string PrimaryAssembly  = "PrimaryAssembly";
    public const string InstallationPath = "InstallationPath";
}
}
