/*
 * Hands out a group security mapper for a group URI; the repository locator and the acting
 * security context are optional and default to null.
 */
using Security.P4536.Data;
using Security.Context;
using Security.P4536;
using DORLERIA.Publications;

namespace DORLERIA.Security
{
    public interface IGroupSecurityFactory
    {
        IGroupSecurityMapper GetGroupMapper(string groupuri, IRepositoryLocator repository = null, ISecurityContext actor = null);

    }
}
