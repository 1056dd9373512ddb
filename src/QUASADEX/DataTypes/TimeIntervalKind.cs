/*
 * Interval units from nanosecond 1 to year 9, in order of size; unspecified is 0.
 */
namespace QUASADEX.DataTypes
{

public enum TimeIntervalKind
{
    unspecified = 0,
    nanosecond  = 1,
    millisecond = 2,
    second      = 3,
    minute      = 4,
    hour        = 5,
    day         = 6,
    week        = 7,
    month       = 8,
    year        = 9
}
}
