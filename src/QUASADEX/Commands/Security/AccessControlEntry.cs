using QUASADEX.Attributes;
using Common;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Describes access rights for a given identity and role
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.AccessControlEntry)]
    public class AccessControlEntry
    {
        /// <summary>
        /// Identity to whom the entry applies
        /// </summary>
        [SerializationSyntax(1)]
        public object Identity;

        /// <summary>
        /// Roles used in the method
        /// </summary>
        [SerializationSyntax(2)]
        public AccessRole Method;
    }
}
