/*
 * Node control codes 0 to 3, plus SUR node dispositions where Active is 200.
 */
namespace QUASADEX.Interfaces
{

public enum CubeNodeControlCode
{
    Unspecified            = 0,
    ForceUtilizationReport = 1,
    FlushSearchStates      = 2,
    ForceDiscovery         = 3
}

public enum CubeSURNodeDisposition
{
    Unspecified = 0,
    Active      = 200
}
}
