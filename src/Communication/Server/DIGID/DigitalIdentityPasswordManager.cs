using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using Common;
using Security.Interfaces.Passwords;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// Provides an entry point for QUASADEX to retrieve a class compatible with the security
    /// model by looking up a token in QUASADEX storage.
    /// </summary>
    [ObjectFactory]
    internal class DigitalIdentityPasswordManager : PasswordManager
	{
		/// <summary>
		/// The target, container and principal are passed on to the base manager unchanged.
		/// </summary>
		public DigitalIdentityPasswordManager(IExecutionTarget et, IKeyStoreContainerHandle c, IPrincipalHandle id) 
            : base(et, c, id)
        {
        }

        /// <summary>
        /// Creates the default context that this provider will use for simple-verification.
        /// </summary>
        /// <returns>The context to set the caller.</returns>
        public override IPasswordContext CreateContext()
        {
            // Each call returns a new context in its initial state, bound to this manager.
            return new DigitalIdentityPasswordContext(this);
        }
    }
}
