/*
 * Declares one empty class with no members and no explicit base type.
 */
namespace QUASADEX.Diagnostics
{
    public class ActivationTraceFlag
    { }
}
