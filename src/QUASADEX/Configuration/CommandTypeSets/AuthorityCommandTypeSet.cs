/*
 * Supplies the certificate-authority create command type and its handler factory type as a small
 * ITypeSet.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the authority command type set.</summary>
    public class AuthorityCommandTypeSet : Common.ITypeSet
    {
        /// <summary>
        /// This field is not static, so each instance builds its own two-entry array.
        /// </summary>
        private readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Commands.Security.CertificateAuthorityCreateCommand),
            typeof(QUASADEX.Commands.Security.CertificateAuthorityHandlerFactory)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            return _types;
        }
    }
}
