using System;
using Security.Interfaces.Authentication;
using QUASADEX.Interfaces;
using Communication.Interfaces;

namespace QUASADEX.Security
{
    /// <summary>
    /// A basic authentication session, suitable when the session serves
    /// an internal purpose as when a worker uses subscriber credentials
    /// to activate before registering with PCS. Actively use of the session
    /// often results in a security exception due to line constraints. 
    /// </summary>
    
    internal class BasicAuthenticationSession : IAuthenticationSession, IAuthenticationPrincipalSession
    {
        #region Constructor
    
        /// <summary>
        /// Values are set only in the constructor, so a session never changes after it is created.
        /// </summary>
        public string AuthenticatedName { get; private set; }
        public string SessionKey { get; private set; }
        public global::Security.ISecurityPrincipal Identity { get; private set; }

        public BasicAuthenticationSession(string key, IPrincipalHandle id, string authname)
        {
            // The key may be null, in which case the authentication manager treats the session as
            // incomplete and does not register it.
            SessionKey = key;
            Identity = id ?? throw new ArgumentNullException();
            // Example: if authname is null and the identity's QualifiedName is "a@b", then
            // AuthenticatedName is "a@b".
            AuthenticatedName = authname ?? id.QualifiedName;
        }
        #endregion
        #region Service Manager

        public object GetService(Type type)
        {
            // This is an exact type match, so requests for base or other interfaces return null.
            if (type == typeof(IAuthenticationPrincipalSession))
            {
                return this;
            }
            return null;
        }
        #endregion
    }
}
