/*
 * Declares a single method that sets a default IPrincipalHandle identity.
 */
using Security;

namespace QUASADEX.Interfaces.Executive
{
    public interface IExecutionTargetOwner
    {
        void SetDefaultIdentity(IPrincipalHandle defaultidentity);
    }
}
