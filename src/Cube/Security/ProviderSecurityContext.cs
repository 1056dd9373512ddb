using Cube.Interface;
using Cube.Interface.Certificates;
using Cube.Interface.Network;
using Cube.Interface.Security;
using Cube.Retention;
using Cube.Statistics;
using Security;
using Security.Interfaces.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cube.Security
{
    /// <summary>
    /// Delimits a security context in which a service request is then performed to be sanctioned, if and when authorized.
    /// </summary>
    public sealed class ProviderSecurityContext : IDisposable, IProviderSecurityContext
    {
        // Scope management.

        /// <summary>
        /// Returns true, if a current security context is available.
        /// </summary>
        public static bool HasCurrent => (_current.Value != null);

        /// <summary>
        /// Generic result context token.
        /// </summary>
        public object Context { get; }

        /// <summary>
        /// Returns the current active context, or null if none is available.
        /// </summary>
        public static IProviderSecurityContext Current => GetActiveContext();

        /// <summary>
        /// Returns security principal that has been delegated onto the context,
        /// typically by some kind of remote service request.
        /// </summary>
        public ISecurityPrincipal Principal { get; }

        /// <summary>
        /// Security principal that has initiated the context.
        /// </summary>
        public ISecurityPrincipal Interactor { get; }

        /// <summary>
        /// Gets remote service certificate if this context relates to store-and-forward operations.
        /// </summary>
        public INodeServiceCertificate Intranode { get; }

        /// <summary>
        /// Gets the remote Layered Network Address if this context relates to a message from neighbourhood.
        /// </summary>
        public Address RemoteLNA { get; }

        /// <summary>
        /// Initializes the security context instance that delimits a security requests scope.
        /// </summary>
        /// <param name="principal">Security principal of this context.</param>
        /// <param name="interactor">Security principal used to establish the context, typically a system principal.</param>
        /// <param name="context">Result token of context, asynchronously computed on return of scope.</param>
        /// <param name="remotelna">Sender of Message that instantiates the context, if known.</param>
        /// <param name="intranode">Service certificate of remote node, if available.</param>
        public ProviderSecurityContext(ISecurityPrincipal principal, ISecurityPrincipal interactor = null, object context = null, Address remotelna = null, INodeServiceCertificate intranode = null)
        {
            // Contexts nest per thread as a stack: each one links to the context that was current
            // when it was created, and disposing it restores that context.
            _previous = _current.Value;
            Context = context;
            Intranode = intranode;
            Principal = principal;
            RemoteLNA = remotelna;
            // The interactor is inherited from the enclosing context when none is given.
            Interactor = interactor ?? _previous?.Interactor;
            _current.Value = this;

            // Retention policy context is transparent unless intranode is established. 
            if (_previous != null && intranode == null) {
                // A nested context without a remote node certificate shares the enclosing
                // context's active context, and with it that context's retention policy. A context
                // with an intranode certificate starts a new active scope.
                _active = _previous._active;
            }
            else { _active = this; }
        }

        public override string ToString() => $"{GetType().Name}({Principal?.Name})";

        public void Dispose()
        {
            // Restoring runs only once, so disposing twice cannot pop an outer context. Disposal
            // must still follow creation order, because this restores _previous regardless of what
            // is current now.
            if (_disposed == false) {
                _disposed = true;
                _current.Value = _previous;
            }
        }

        /// <summary>
        /// Returns a Boolean value that indicates whether a current active security context is available.
        /// </summary>
        /// <param name="pc">Active Cube security context, or null.</param>
        /// <returns>True, if active security context is available.</returns>
        public static bool TryGetActiveContext(out IProviderSecurityContext pc)  
        {
            if (_current.Value != null) {             
                // This returns the active context, which may be an outer one rather than the
                // innermost.
                pc = _current.Value._active;  
            }   
            else { pc = null; }
            return (pc != null);
        }

        /// <summary>
        /// Returns retention policy of this security context principal.
        /// </summary>
        /// <returns>Security principal retention policy.</returns>
        public IRetentionPolicy GetPolicy() 
        {
            // The policy is computed lazily, once per instance. A null Principal yields the
            // anonymous policy.
            if (_policy == null) {
                _policy = RetentionPolicyFactory.GetPolicy(Principal);
            }
            return _policy;
        }

        /// <summary>
        /// Returns sequence of authenticated names of this security context principal.
        /// </summary>
        /// <returns>Security principal authenticated principal names.</returns>
        public IEnumerable<AuthenticatedName> GetAuthenticatedNames() => AuthenticatedNameFactory.GetNames(Principal);

        /// <summary>
        /// Returns first authenticated name of this security context principal.
        /// </summary>
        /// <returns>Security principal authenticated principal name.</returns>
        public AuthenticatedName GetCallerName() => AuthenticatedNameFactory.GetFirstName(Principal);



        // Provides statically accessible context.
        private static readonly ThreadLocal<ProviderSecurityContext> _current = new ThreadLocal<ProviderSecurityContext>();

        // Returns best available active context.
        private static IProviderSecurityContext GetActiveContext()
        {
            TryGetActiveContext(out var pc);
            return pc;
        }

        // Chained delimiter instances.
        private readonly ProviderSecurityContext _previous;
        private readonly ProviderSecurityContext _active;

        // Context's effective security policy statement, if established.
        private IRetentionPolicy _policy;

        // Indicates that context has been properly disposed.
        private bool _disposed;
    }
}
