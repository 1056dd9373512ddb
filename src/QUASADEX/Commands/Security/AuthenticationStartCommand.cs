using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation that starts an authentication with a given method descriptor
    /// </summary>
    public class AuthenticationStartCommand
    {
        /// <summary>
        /// Descriptor containing the methods which aren't implicit
        /// </summary>
		public AuthenticationMethodDescriptor Descriptor;

        /// <summary>
        /// Reserved session manifest for the authentication process, must be a reserved session because
        /// it will be used for a temporal session
        /// </summary>
		public object Manifest;

        /// <summary>
        /// Identity reference for the service which provides the authentication method
        /// </summary>
		public object ServiceIdentity;
	}

}
