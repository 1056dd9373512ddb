using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Security.Interfaces.Authentication;
using QUASADEX;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Implementation.AuthenticationManager;
using QUASADEX.Security.Operations;
using Communication.Interfaces;

namespace QUASADEX.Security
{
    /// <summary>
    /// Provides the message handling for security authentication arbitration (SAM).
    /// Caches authentication methods and serves inquiries.
    /// ECAP and plaintext authentication are enumerated.
    /// </summary>

    internal class AuthenticationManager
        : AuthenticationManager0Z
        , IAuthenticationManagerConfiguration
    {
        #region Local classes

        /// <summary>
        /// Holds one registered descriptor. Entries are only ever appended under Lock, so the order
        /// in which methods were registered is the order that inquiries return.
        /// </summary>
        private class MethodEntry
        {
            public readonly AuthenticationMethodDescriptor Descriptor;

            public MethodEntry(AuthenticationMethodDescriptor descriptor)
            {
                Descriptor = descriptor;
            }
        }

        // ReSharper disable once ClassWithVirtualMembersNeverInherited.Local
        private class MethodCollection
            : List<MethodEntry>
        {

        }
        #endregion
        /// <summary>
        /// Resolved from the factory on every access rather than cached, so a replaced converter
        /// service takes effect without rebuilding the manager.
        /// </summary>
        protected IDomainConverter DomainConverter
            => ObjectFactory.GetService<IDomainConverter>();

        protected ISecurityConverter SecurityConverter
            => ObjectFactory.GetService<ISecurityConverter>();

        /// <summary>
        /// Keyed by the strings built in MakeCollectionKey. Reads and writes of both collections
        /// must hold Lock, because Inquiry and the configuration methods run on caller threads.
        /// </summary>
        private readonly Dictionary<string, MethodCollection> _methods = new Dictionary<string, MethodCollection>();
        private readonly HashSet<string> _domains = new HashSet<string>();

        /// <summary>
        /// The target must not be parented, or construction throws before the manager exists.
        /// </summary>
        public AuthenticationManager(IExecutionTarget et): base(et)
        {
            if (et.IsParented())
            {
                throw new ArgumentException(
                    "E2162-30: authentication manager requires a non-parented target.");
            }
        }

        public override StereoType GetKind()
        {
            return new StereoTypes.AuthenticationManagerStereoType();
        }

        public sealed override IAuthenticationSession Open(object argument, IExecutionTarget etrequesting, 
            IPrincipalHandle idrequestor)
        {
            // Note: idrequestor is the principal of the entity requesting authentication, 
            // not the principal of the authenticated identity. Authenticated principals are
            // determined by the authentication context passed via authenticationsession.

            // Authentication is processed directly in the calling thread under the support
            // of locks and other threadsafe methods. The authentication manager provides
            // service rather than object behavior. This also avoids unnecessary data copies.

            ValidateEventProcessing(false);

            // Dispatches on the runtime type of argument. Null and unknown types throw, so a null
            // session here means a handler returned null.
            IAuthenticationSession session = ConvertToSession(argument, etrequesting, idrequestor);  
            if (session == null)
            {
                throw new InvalidOperationException(
                    "E2473-25: authentication manager session was not created.");
            }

            // Only sessions that already carry a key are registered. A handshake still in progress
            // has no key, is returned to the caller unregistered and so cannot yet be found by its
            // key.
            if (session.SessionKey != null) // makes sure this is a completely established session
            {
                RegisterSession(session);
            }
            else
            {
                // incomplete session (like ecap handshake) is not registered
            }

            // The log builds strings from the argument and the session, so this path is gated on
            // Verbose to avoid that cost on every open.
            if (Verbose)
            {
                Common.Log.CreateDebug()
                    .WithSeverity(Common.LogSeverity.Verbose)
                    .WithHeader(
                        $"M2582-11: SAM accepted {(session.AuthenticatedName ?? "anonymous").Quote()} " +
                        $"on target {etrequesting.TargetIdentifier.To7String()}.")
                    .WithData(new object[]
                    {
                        "- argument: [" + argument + "]\n" +
                        "- result:   [" + session + "]"
                    })
                    .Submit();
            }
            return session;
        }
        #region Session mapping (SAM)

        /// <summary>
        /// Blocks until the target thread has applied the mapping. A failed event surfaces here
        /// through WaitAndValidate.
        /// </summary>
        public void MapCredential(IPrincipalHandle principal, ICredentialObject credential)
        {
            // The principal is checked before the username fallback below, which reads
            // principal.PrimaryName.
            principal = principal ?? throw new ArgumentNullException();

            // The identity must be resolved on the target thread to avoid the necessity of
            // locking the data structures during this call.

            string username = credential.UserName ?? principal.PrimaryName ?? throw new ArgumentException(
                "E2252-23: credential mapping requires username.");

            // The validator is built on the calling thread. Only the finished entry crosses to the
            // target thread.
            IAuthenticationCredentialValidator validator = SecurityConverter.ConvertToCredentialValidator(Target, credential);

            var entry = new Credentials.StaticCredentialEntry(principal, username, validator);

            QueueEvent(new MapCredentialEvent(entry)).WaitAndValidate();
        }

        #endregion
        #region Method inquiry

        public AuthenticationMethodCollection Inquiry(IExecutionContext ec, AuthenticationMethodInquiryCommand inquiry)
        {
            // A null inquiry domain stays null, and MakeCollectionKey files it under "all".
            DomainSpecifier domspec = inquiry.Domain == null ? null : DomainConverter.ConvertToDomainSpecifier(ec, inquiry.Domain);
            PopulateDomain(domspec);

            // The lookup below uses the same MakeCollectionKey form that RegisterMethod stores under,
            // "quasadex:authentication:<domain|all>:group:<group|$common>", with the inquired group.
            string domkey = MakeCollectionKey(domspec, inquiry.Group);

            var collection = new AuthenticationMethodCollection();

            lock (Lock)
            {
                // Try to lookup the group with the domain key

                if (!_methods.TryGetValue(domkey, out MethodCollection mc))
                {
                    // Return empty set when no methods regardless of verbosity
                    Common.Log.Warning("W3083-02: [{0}] no authentication methods for domain {1}.", 
                        this, domkey.Quote());
                    // A missing key yields an empty array rather than null, so callers can
                    // enumerate the result without checking.
                    collection.Methods = new AuthenticationMethodDescriptor[0];
                }
                else
                {
                    // The descriptors are copied into a new array while the lock is held, so
                    // callers never see the live list.
                    collection.Methods = mc.Select(e => e.Descriptor).ToArray();
                }
            }

            return collection;
        }
        #endregion
        #region Session validation overridden hook

        protected override bool IsUserNameEligibleForCatalog(string username)
        {
            return username.ValidateEmailName();
        }
        #endregion
        #region ObjectFactory

        /// <summary>
        /// Returns this manager for any type it implements, including base classes and interfaces.
        /// Any other type yields null.
        /// </summary>
        public object GetService(Type type)
        {
            // Note: this method should exist as a state member that defines the service to
            // be supported by the session based on its capabilities. Thus the identity 
            // controller always supports this service but the session does not necessarily
            // support it. If so, it would be included here.

            if (type.IsAssignableFrom(GetType()))
            {
                return this;
            }

            return null;
        }
        #endregion
        #region Service Clients

        void IAuthenticationManagerConfiguration.RegisterMethod(AuthenticationMethodDescriptor descriptor)
        {
            // Domain is cast to DomainSpecifier, so a descriptor whose Domain is some other type
            // throws here. A null Domain files under "all", and a null group files under
            // "$common".
            var key = MakeCollectionKey((DomainSpecifier)descriptor.Domain, descriptor.Group);

            lock (Lock)
            {
                // Insert the collection if one does not yet exist for this key

                if (!_methods.TryGetValue(key, out MethodCollection collection))
                {
                    collection = new MethodCollection();
                    // The list is created on first use of a key. Repeat registrations append, and
                    // duplicates are not filtered out.
                    _methods.Add(key, collection);
                }
                collection.Add(new MethodEntry(descriptor));
            }
        }

        AuthenticationMethodDescriptor[] IAuthenticationManagerConfiguration.QueryMethods(DomainSpecifier domspec, string group)
        {
            AuthenticationMethodDescriptor[] descriptors;

            string key = MakeCollectionKey(domspec, group);

            lock (Lock)
            {
                if (!_methods.TryGetValue(key, out MethodCollection collection))
                {
                    // The warning is skipped for a null domain, because the "all" collection is
                    // allowed to be empty.
                    if (domspec != null)
                    {
                        Warning("W2162-29: authentication manager found no methods for domain " + domspec.Name + ", check parameter (" + key + ").");
                    }
                    descriptors = new AuthenticationMethodDescriptor[0];
                }
                else
                {
                    descriptors = collection.Select(e => e.Descriptor).ToArray();
                }
            }

            return descriptors;
        }
        #endregion
        #region Helpers

        private string MakeCollectionKey(DomainSpecifier domain, string group)
        {
            // Example: domain "x" and group null give "quasadex:authentication:x:group:$common".
            return new[] { "quasadex:authentication", domain == null ? "all" : domain.Name, "group", group ?? "$common" }.ToSeparatorList(":");
        }

        private AuthenticationMethodDescriptor ValidateAuthenticationDescriptor(IExecutionContext ec, AuthenticationMethodDescriptor descriptor)
        {
            if (descriptor.MethodSpecifier == null)
            {
                throw new Exceptions.ControllerArgumentException(this, "missing authentication method specifier.");
            }

            if (descriptor.ServiceIdentity == null)
            {
                throw new Exceptions.ControllerArgumentException(this, "missing service identity.");
            }

            if (descriptor.Domain != null)
            {
                descriptor.Domain = DomainConverter.ConvertToDomainSpecifier(ec, descriptor.Domain);
            }
            return descriptor;
        }

        private IAuthenticationSession OpenDescriptor(AuthenticationMethodDescriptor descriptor, IExecutionTarget etrequesting)
        {
            // Note:  authentication method may be associated with different or parent identities,
            // e.g. a CA certificate located in the enterprise directory to uniquely identify a 
            // subscriber identity.  

            IAuthenticationServiceDriver driver = new AuthenticationDriverFactory(Target).WithMethod(descriptor.MethodSpecifier).Create();

            var session = driver.Initialize(etrequesting, descriptor);
            return session;
        }

        /// <summary>
        /// Names already in _domains return early. Only the membership test runs under Lock, so the
        /// service lookup below runs outside it.
        /// </summary>
        private void PopulateDomain(DomainSpecifier domain)
        {
            if (domain == null)
            {
                return; // optional
            }

            lock (Lock)
            {
                if (_domains.Contains(domain.Name))
                {
                    return;
                }
            }

            Commands.ServiceLocator locator = Target.GetDomainService(domain, new OpenAuthenticationServiceSpecifier());
        }

        private IAuthenticationSession ConvertToSession(object argument, 
            IExecutionTarget etrequesting, IPrincipalHandle idrequestor)
        {
            if (argument == null)
            {
                throw new ArgumentException(
                    "E2109-33: authentication manager session open argument required.");
            }

            IAuthenticationSession session;
            switch (argument)
            {
                // This case is tested before the descriptor and string cases, so an argument that
                // matches several types is treated as a password context.
                case IAuthenticationContextWithPassword secure when secure is IAuthenticationContextWithPassword:
                    session = OpenPassword(secure, idrequestor);
                    break;
                case AuthenticationMethodDescriptor descriptor:
                    session = OpenDescriptor(descriptor, etrequesting);
                    break;
                case string key:
                    // A session key that is not known to the manager is rejected with an exception
                    // rather than opening a new session.
                    if (!TryLookupSessionKey(key, out session))
                    {
                        throw new ArgumentException("E2109-34: authentication manager session-key " +
                                                    key.Quote() + "was not accepted.");
                    }
                    break;
                case SessionAuthenticationData data:
                    session = OpenAuthenticationData(data, etrequesting);
                    break;
                case ISessionAuthenticationContext gds:
                    session = OpenSessionAuthenticationContext(gds);
                    break;
                case IAuthenticationContextSession iac:
                    session = OpenSecurityAuthenticationContext(iac);
                    break;
                default:
                    throw new ArgumentException("E2109-08: authentication manager cannot use [" + argument +
                                                "] for authentication.");
            }

            return session;
        }
        #endregion
    }
}
