using System.Threading.Tasks;
using DORLERIA.Publications;

namespace DORLERIA.Security
{
    /// <summary>
    /// Defines OPERATIONS that can be performed by group security mappers.
    /// </summary>
    public interface IGroupSecurityMapper
    {
        /// <summary>
        /// Update cloud and desktop storage pursuant to changes in ACL (including the
        /// default access level of <see cref="SharingGroup.Modality"/> and Versioning 
        /// attribute DataAssociations: ReadsCurrentOnly, RetainsHistory.
        /// </summary>
        Task Apply(SharingGroup sgroup);

        /// <summary>
        /// Reports the status of the member this mapper serves, within the group whose URI was
        /// given to the factory.
        /// </summary>
        Task<IGroupMemberStatus> GetMemberStatus();
    }
}
