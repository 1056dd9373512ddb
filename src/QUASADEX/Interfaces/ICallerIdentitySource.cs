/*
 * Returns an untyped authentication context.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using Security;

namespace QUASADEX.Interfaces
{

public interface ICallerIdentitySource
{
    object GetAuthenticationContext();
}

}
