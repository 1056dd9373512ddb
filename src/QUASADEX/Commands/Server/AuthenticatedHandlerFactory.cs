/*
 * Abstract base for handler factories that carry a credential, set either by a subclass grammar or
 * through SetCredential.
 */
using System.Security.Principal;
using DORLERIA;
using QUASADEX.Commands.Security;
using QUASADEX.RuntimeTypes;
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Server
{
    public abstract class AuthenticatedHandlerFactory : HttpHandlerFactory
    {
        /// <summary>
        /// Serialized in slot 1, which CubeHandlerFactory keeps clear by numbering its own field
        /// 16.
        /// </summary>
        [SerializationSyntax(1)]
        public object Credential;

        protected void SetCredential(object id)
        {
            this.Credential = id;
        }
    }
}
