using System.Collections.Generic;

using global::Security.Context;

namespace DORLERIA.Shell.Data
{
    public class UserStatus
    {
        /// <summary>
        /// Login name, kept apart from the display name below.
        /// </summary>
        public string UserName;

        /// <summary>
        /// Identifies the key used by this context.
        /// </summary>
        public string KeyIdentifier;

        /// <summary>
        /// the display name
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// if the context holds a private key
        /// </summary>
        public bool HasPrivateKey;

        /// <summary>
        /// if this is a default context
        /// </summary>
        public bool IsDefault;

        /// <summary>
        /// associated repository URLs
        /// </summary>
        public List<string> RepositoryURIs;

        /// <summary>
        /// the actual key holder
        /// </summary>
        public ISecurityContext Credential;
    }
}
