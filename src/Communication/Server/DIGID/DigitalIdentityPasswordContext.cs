using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.Security.Implementation.PasswordContext;
using Common;
using Security;
using Security.Certificates;
using Security.Interfaces;
using Security.Interfaces.Passwords;
using Security.Methods.Passwords;
using System;
using System.Security;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// Provides a password context for the digital identity password service.
    /// </summary>
    internal class DigitalIdentityPasswordContext : PasswordContext, IPasswordContextCredentials
	{
        private readonly IPasswordService _manager;
        /// <summary>
        /// The state starts as Initial, so Method returns null until a verified state is reached.
        /// </summary>
        private PasswordContext00Abstract.StateBase _state;

        /// <summary>
        /// Gets a <see cref="ISecurityPrincipal"/> object representing the host's identity.
        /// </summary>
        /// <value>The host identity.</value>
        public ISecurityPrincipal HostIdentity => Manager.Identity;

        protected override IPasswordService Manager => _manager;

        /// <summary>
		/// Gets the password method matching the current verification state,
		/// or <c>null</c> when no verification has completed.
		/// </summary>
		public Object Method
        {
            get
            {
                if (this._state is PasswordContext00Abstract.LoginVerified)
                    return new DIGIDPasswordMethod();
                else if (this._state is PasswordContext00Abstract.ActivationVerified)
                    return new DIGIDActivationMethod();
                return null;
            }
        }

        /// <summary>
        /// Initializes the context with the specified password service.
        /// </summary>
        /// <param name="manager">The password service.</param>
        public DigitalIdentityPasswordContext(IPasswordService manager) 
            : base(manager.Identity)
        {
            _state = new PasswordContext00Abstract.Initial();
            _manager = manager;
        }

        /// <inheritdoc/>
        public override Object GetService(Type stype) => stype.IsAssignableFrom(GetType()) ? this : Manager.GetService(stype);
    }
}
