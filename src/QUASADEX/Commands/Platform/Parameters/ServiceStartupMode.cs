/*
 * Service startup modes numbered 2 to 4; no member is 0, so the default value has no name.
 */
namespace QUASADEX.Commands.Platform.Parameters
{

public enum ServiceStartupMode
{
    Automatic = 2,
    Manual    = 3,
    Disabled  = 4
}
}
