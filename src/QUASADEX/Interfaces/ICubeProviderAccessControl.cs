/*
 * Exposes a settable access control specifier of the same shape as ICubeClusterNode.AccessControl.
 */
using QUASADEX.Commands.Security;
using Common.Xml;


namespace QUASADEX.Interfaces
{
    public interface ICubeProviderAccessControl
    {
        #region Members

        AccessControlSpecifier AccessControl { get; set; }

        #endregion
    }
}
