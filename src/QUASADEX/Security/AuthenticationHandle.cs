/*
 * Abstract base for authentication handles. The constructor binds the handle to its parent
 * execution target when the subclass requires one, and it defers getting the service identity
 * until first use. Subclasses supply the authenticated name and the service identity. They may
 * override the identity, session, descriptor and validation members, whose defaults return null or
 * refuse the request.
 */
using System;
using Communication.Interfaces;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using Security.Interfaces.Authentication;
using Security;

namespace QUASADEX.Security
{
    /// <summary>
    /// Provides an abstract implementation of the <see cref="IAuthenticationHandle"/>.
    /// </summary>
    public abstract class AuthenticationHandle : Handle, IAuthenticationHandle
    {
        private readonly IExecutionTarget _parent;
        private readonly Lazy<IPrincipalHandle> _serviceidentity;

        public abstract string AuthenticatedName { get; }

        protected abstract IPrincipalHandle AcquireServiceIdentity();

        public virtual ISecurityPrincipal AuthenticatedIdentity => null;

        public virtual ISecurityPrincipal LocalIdentity => null;

        public virtual string SessionKey => Session?.ID;

        public IExecutionTarget Parent => _parent;

        /// <summary>
        /// AcquireServiceIdentity runs on the first read, and its result is cached for later reads.
        /// </summary>
        public IPrincipalHandle ServiceIdentity => _serviceidentity.Value;

        public virtual string ServiceName => null;

        public virtual IWebBrowserSession Session => null;

        public virtual AuthenticationMethodDescriptor Descriptor => null;

        /// <summary>
        /// The base constructor reads this property, so an override runs before the subclass
        /// constructor body and must not rely on subclass fields. When it is false, Parent stays
        /// null.
        /// </summary>
        public virtual bool IsParentRequired => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationHandle"/> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public AuthenticationHandle(IExecutionTarget target)
            : base(target)
        {
            if (IsParentRequired)
            {
                if (target.TryGetParentTarget(out _parent) == false)
                {
                    throw new ArgumentException(@"E2473-20: authentication handle [" + this + "] requires a parent target.");
                }
            }

            _serviceidentity = new Lazy<IPrincipalHandle>(AcquireServiceIdentity);
        }

        /// <summary>
        /// Returns this handle when its runtime type can be assigned to the requested type, for
        /// example IAuthenticationHandle; otherwise it returns null.
        /// </summary>
        public virtual object GetService(Type stype)
        {
            if (stype.IsAssignableFrom(GetType()))
            {
                return this;
            }

            return null;
        }

        public virtual object Validate(object argument)
        {
            throw new NotSupportedException("E2161-39: authentication [" + this + "] does not support [" + argument + @"].");
        }
    }
}
