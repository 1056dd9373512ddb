/*
 * Kind of a performance value: Current, Absolute or Duration, numbered 0 to 2.
 */
namespace QUASADEX.Commands.Logging.Performance
{

public enum PerformanceValueKind
{
    Current  = 0,
    Absolute = 1,
    Duration = 2
}
}
