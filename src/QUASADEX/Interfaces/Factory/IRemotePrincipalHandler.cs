/*
 * Exposes a settable IRemotePrincipalManager through the PrincipalBroker property.
 */
using Security;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactory]
    public interface IRemotePrincipalHandler
    {
        IRemotePrincipalManager PrincipalBroker { get; set; }
    }
}
