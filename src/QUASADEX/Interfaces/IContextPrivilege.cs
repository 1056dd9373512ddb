/*
 * Adds and removes access roles, each returning a boolean, and checks a privilege by type.
 */
using System;

using QUASADEX.Commands.Security;



namespace QUASADEX.Interfaces
{
    public interface IContextPrivilege
    {
        #region Members

        bool AddPrivilege(AccessRole role);

        bool RemovePrivilege(AccessRole role);

        bool HasPrivilege(Type type);

        #endregion
    }
}
