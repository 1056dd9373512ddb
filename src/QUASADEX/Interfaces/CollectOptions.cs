/*
 * Values 0, 1, 2 and 4 are distinct bits, and Current sets none, so Export combined with AddRef by
 * | is 6.
 */
namespace QUASADEX.Interfaces
{

public enum CollectOptions
{
    Current = 0,
    Top     = 1,
    Export  = 2,
    AddRef  = 4
}
}
