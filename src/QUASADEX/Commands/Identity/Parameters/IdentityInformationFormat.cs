/*
 * Output format for identity information: Default at 0 or Table at 1.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Identity.Parameters
{
public enum IdentityInformationFormat
{
    Default   = 0,
    Table     = 1
}
}
