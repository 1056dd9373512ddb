/*
 * Defines two asynchronous operations on a group: applying a SharingGroup, and obtaining an
 * IGroupMemberStatus.
 */
using System.Threading.Tasks;
using Security.Context;
using Security.P4536;
using DORLERIA.Security.Data;
using DORLERIA.Publications;

namespace DORLERIA.Security
{
    public interface IGroupSecurityMapper
    {
        Task Apply(SharingGroup sgroup);

        Task<IGroupMemberStatus> GetMemberStatus();
    }
}
