using DORLERIA.Security;
using DORLERIA.Publications;
using Security.P4536;
using Security.P4536.Data;
using DORLERIA;

namespace DORLERIA.Security
{
    /// <summary>
    /// Provides methods to map from security contexts to groups that protect dorleRia
    /// resources.
    /// </summary>
    public interface IGroupSecurityFactory
    {
        /// <summary>
        /// Returns an object that coordinates with a co-equal dorleRia object using
        /// a group member certificate context implementation.
        /// </summary>
        /// <param name="groupuri">Group URI that defines authority.</param>
        /// <param name="actor">Security context that describes the provider, typically SGI.</param>
        IGroupSecurityMapper GetGroupMapper(string groupuri,
            IRepositoryLocator repository = null,
            global::Security.Context.ISecurityContext actor = null);
    }
}
