/*
 * Supplies the security access-role types as a fixed ITypeSet list. BasicCommandTypeSet yields an
 * instance of this set as one of its nested sets.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the access role type set.</summary>
    public class AccessRoleTypeSet : Common.ITypeSet
    {
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Commands.Security.AccessRole),
            typeof(QUASADEX.Commands.Security.ReadAccess),
            typeof(QUASADEX.Commands.Security.WriteAccess),
            typeof(QUASADEX.Commands.Security.OwnerAccess),
            typeof(QUASADEX.Commands.Security.SupervisorAccess),
            typeof(QUASADEX.Commands.Security.ConnectAccess),
            typeof(QUASADEX.Commands.Security.AllAccess)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Returns the static array itself, so every call and every instance hands back the
            // same array, in declaration order.
            return _types;
        }
    }
}
