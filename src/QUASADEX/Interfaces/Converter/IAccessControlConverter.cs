using QUASADEX.Commands.Security;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts access control lists and entries from and to the forms the commands use.
    /// </summary>
    public interface IAccessControlConverter
    {
        AccessControlSpecifier ConvertToAccessControl(IExecutionContext ec, object argument, bool optional = false);

        /// <summary>
        /// Resolves the subjects of the access control to principals.
        /// </summary>
        AccessControlSpecifier MakePrincipalAccessControl(IExecutionContext ec, AccessControlSpecifier acl);

        string ConvertToDebugString(AccessControlSpecifier acl);

        Cube.Interface.AccessControl ConvertToCubeAccessControl(IExecutionContext ec, AccessControlSpecifier acl);
    }
}
