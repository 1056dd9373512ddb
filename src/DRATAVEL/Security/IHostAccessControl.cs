/*
 * Declares host-level checks of an authorization ticket against a permission level and
 * invalidation of access by name.
 */
using DRATAVEL.Data;
using System.Collections.Generic;

namespace DRATAVEL.Security
{
    public interface IHostAccessControl
    {
        bool CheckAccess(IAuthorizationTicket ticket, PermissionLevel level);

        bool InvalidateAccess(IEnumerable<string> names);
    }
}
