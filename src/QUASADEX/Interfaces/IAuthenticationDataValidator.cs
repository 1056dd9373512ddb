/*
 * Accepts or rejects an untyped argument and exposes the authenticated name.
 */
using Common;

namespace QUASADEX.Interfaces
{

[ObjectFactory]
public interface IAuthenticationDataValidator
{
    string AuthenticatedName { get; }

    bool Accept(object argument);
}
}
