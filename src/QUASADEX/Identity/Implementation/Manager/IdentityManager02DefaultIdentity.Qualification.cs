using QUASADEX.Interfaces;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract partial class IdentityManager02DefaultIdentity
    {
        /// <summary>
        /// A session is owned by a local self-signed identity, or by one whose certificate its
        /// authority keeps fresh.
        /// </summary>
        private bool IsQualifiedForDefaultIdentity(IPrincipalHandle handle)
        {
            return handle.IsSelfSigned || handle.IsFresh;
        }
    }
}
