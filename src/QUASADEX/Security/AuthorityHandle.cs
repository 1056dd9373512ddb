using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Security;
using Security.Interfaces;
using Security.Interfaces.Authorities;
using QUASADEX;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Mail;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Security.Implementation.AuthorityHandle;
using QUASADEX.Security.Operations;

namespace QUASADEX.Security
{
    /// <summary>
    /// Class that <see cref="IAuthorityController"/> uses to authorize subscribers and
    /// identities on the network. The authority handle is accessed by its principal handle 
    /// which restricts the domains and hosted identities that the authority is permitted to
    /// authorize. For more information see [CFSID-ASSEMBLY]. 
    /// </summary>

    internal class AuthorityHandle : AuthorityHandle0Z, ILocalAuthorityHandle, IPrincipalAuthority, ISupportAssetQuery
    {
        #region Parameters

        /// <summary>
        /// Assigned only in the constructor, which requires a certificate with a private key.
        /// </summary>
        private readonly ISecurityPrincipal _identity;
        private readonly AuthorityParameters _parameters;

        public override object Catalog
        {
            get => _parameters.Catalog;
        }

        public override ISecurityPrincipal Identity
        {
            get => _identity;
        }

        public MailRecipientSpecifier ActivationSender
        {
            get => _parameters.ActivationSender;
        }

        /// <summary>
        /// Queried from the target on every access, never cached.
        /// </summary>
        protected IHostActivationManager ActivationManager
            => Target.ExecuteExtract<IHostActivationManager>(new ActivationManagerGetCommand());

        // This may result in an unstable behavior if changed at runtime.
        // The activation-send command will now complete successfully but
        // the result will contain [null] indicating that no message was
        // somehow sent.

        public bool DisableActivationMessageSending
        {
            get => _parameters.DisableActivationMessageSending;
        }

        public override bool EnableAnonymousSubscribers
        {
            get => _parameters.EnableAnonymousSubscribers;
        }

        public override bool DisableFreshnessPublication
        {
            get => _parameters.DisableFreshnessPublication;
        }

        /// <summary>
        /// Lifetime in seconds. It is passed as 300.0 when registering a local code and cast to the
        /// int 300 for the send command.
        /// </summary>
        protected const double ActivationCodeLifeTimeInterval = 300.0;

        public string StaticActivationCode
        {
            get => _parameters.StaticActivationCode;
        }

        /// <summary>
        /// Maps a protocol context identifier to the caller recorded when that session was created.
        /// </summary>
        private readonly Dictionary<object, CallerEntry> _callermap;

        public IEnumerable<ISecurityPrincipal> TrustedKeyStoreManagers
        {
            get
            {
                lock (Lock)
                {
                    // Returns a copy, so callers can enumerate it without holding Lock.
                    return _trustedkeymanagers.Values.ToList();
                }
            }
            // Replaces the whole set. A null value empties it. When several managers share a
            // KeyID, the first one in the sequence is kept.
            set
            {
                lock (Lock)
                {
                    _trustedkeymanagers.Clear();
                    if (value != null)
                    {
                        foreach (var ksm in value)
                        {
                            if (!_trustedkeymanagers.ContainsKey(ksm.KeyID))
                            {
                                _trustedkeymanagers.Add(ksm.KeyID, ksm);
                            }
                        }
                    }
                }
            }
        }

        private readonly Dictionary<string, ISecurityPrincipal> _trustedkeymanagers;

        public override bool AcceptHostNames
        {
            get => _parameters.AcceptHostNames;
        }

        #endregion
        #region Life cycle

        public AuthorityHandle(IPrincipalHandle principal, AuthorityParameters parameters)
            : base(principal.Target)
        {
            // This check comes after base(principal.Target) has already dereferenced principal, so
            // a null principal fails in that call first.
            principal = principal ?? throw new ArgumentNullException();

            // Principal must be local asset from the constructor

            if (principal.Certificate == null || !principal.HasPrivateKey)
            {
                throw new PrincipalPrivateKeyUnavailableException("E2197-18: authority requires private key certificate.");
            }

            _identity = principal;

            _parameters = parameters ?? throw new ArgumentNullException();
            _callermap = new Dictionary<object, CallerEntry>();
            _trustedkeymanagers = new Dictionary<string, ISecurityPrincipal>();

            // Attached only after every check has passed, so a rejected principal never holds a
            // reference to a half-built handle.
            principal.AttachObject(this, HandleAttachOption.visible);
        }

        #endregion
        #region Access methods

        public override StereoType GetKind()
        {
            return new StereoTypes.CertificateAuthorityStereoType();
        }

        #endregion
        #region Public methods

        public void Start()
        {
            Validate();
        }

        /// <summary>
        /// Each session is registered under the identifier of its new protocol context. A duplicate
        /// identifier would make Dictionary.Add throw.
        /// </summary>
        public override ISecurityProtocolTerminal CreateSession(ISecurityPrincipal caller = null, AuthoritySessionOptions options = null)
        {
            Validate();

            var context = new global::Security.ECAP.ECAProtocolFactory().CreateAuthority(_identity); // anonymous

            // Note:  the caller is undetermined at this time.  Some members such as IsActivationRequired
            // take the null caller as a degenerate case, e.g. a subscriber with no identity.

            var entry = new CallerEntry(caller, options);

            lock (Lock)
            {
                _callermap.Add(context.Identifier, entry);
            }
            return context;
        }

        #region Specialized methods

        // Note: in IPC implementation, the [context] object was a model of ECAuthority, however
        // we need the address of the caller and that only exists in the endpoint. The 
        // security context is thus a handle into security controller sessiono map.

        public bool IsActivationRequired(ISecurityProtocolTerminal context, string name)
        {
            // By default, all callers are required to provide activation code.
            // Note: eventually different callers may be able to bypass at the
            // discretion of the CSS. For now, activation code is always required.

            // NO LONGER: this answer is still true if the hostname does not match.
            // Instead. name == null returns true always. 

            bool iar = true;

            // Throws if the context was not created by CreateSession.
            CallerEntry centry = GetContextEntry(context);

            // IdentitySelector impl. akin to resolveidentity 
            // in security controller, fld86.

            IdentitySelector selector = IdentityConverter.ConvertToSelector(name);

            // Only hosted identity names from a trusted key store manager skip activation. Every
            // other name, including those that produce a different selector type, requires it.
            if (selector is HostedIdentitySelector selected)
            {
                if (IsTrustedKeyStoreManager(centry, selected))
                {
                    // security boundary: not requiring activation code
                    iar = false;
                }
                else
                {
                    Warning("W2164-29: authority [" + this + "] caller " + (centry.Caller == null ? "anonymous" : "[" + centry.Caller + "]") + " is not a trusted key store manager, activation will be required.");
                }
            }
            else
            {
                // Note: we don't know the address of the subscriber yet, so
                // an anonymous or named activation is still required.
                // Note: are we sure?
                iar = true;
            }
            return iar;
        }


        public object SendActivationCode(ISecurityProtocolTerminal context, string name)
        {
            if (!DisableActivationMessageSending)
            {
                var ac = new ActivationSendCommand();
                ac.Context = context;
                ac.Sender = ActivationSender;
                ac.SubscriberName = name;
                // The lifetime is cast to whole seconds for the command.
                ac.Duration = (int) ActivationCodeLifeTimeInterval;
                // A null value leaves generation of the code to whatever handles the command.
                ac.ActivationCode = StaticActivationCode; // may be null
                ActivationSendResult result = Target.ExecuteExtract<ActivationSendResult>(ac);
                return result.MessageIdentifier;
            }
            else
            {
                // Note: does the manager need to be trusted? (185) This is 
                // is only getting called from an authserver process.
                // Note: this method is only called from Security.Authentication.ECAP
                // when hasidentity is false and contractorcomponent is not

                return SendNonDeliveryActivationCode(context, name);
            }
        }

        private object SendNonDeliveryActivationCode(ISecurityProtocolTerminal context, string name)
        {
            // A static code takes precedence over a generated one, so every subscriber receives
            // the same code.
            string ac = StaticActivationCode ?? ActivationManager.CreateActivationCode(name);
            ActivationManager.RegisterContext(name, ac, context, ActivationCodeLifeTimeInterval);

            // The code is written to the status log because no message carries it in this mode.
            Status("W2177-10: authority [" + this + "] activation disabled, code " + ac + " was not sent to " + name.Quote() + ".");
            return null;
        }

        /// <summary>
        /// Returns this from ECAP.
        /// </summary>

        public bool ValidateActivationCode(ISecurityProtocolTerminal context, string ac)
        {
            bool result;

            // These branches mirror SendActivationCode: the command when sending is enabled, the
            // local manager when there is no static code, and otherwise an ordinal comparison with
            // the static code.
            if (!DisableActivationMessageSending)
            {
                var vac = new ActivationValidateCommand();
                vac.ActivationCode = ac;
                vac.Context = context;

                ActivationValidateResult avr = Target.ExecuteExtract<ActivationValidateResult>(vac);
                result = avr.Success;
            }
            else if (StaticActivationCode == null)
            {
                result = ActivationManager.ValidateActivationCode(context, ac);
            }
            else if (StaticActivationCode == ac)
            {
                Warning("W2249-13: authority [" + this + "] accepting static activation code.");
                result = true;
            }
            else
            {
                Warning("W2249-14: authority [" + this + "] activation code does not match.");
                result = false;
            }

            return result;
        }

        #endregion
        #region CA Protocol Methods [775]

        /// <summary>
        /// Blocks until the target thread has processed the issue event. s is assigned only after
        /// ValidateSuccess passes, so a failure throws before s is set.
        /// </summary>
        public ICertificate Issue(ISecurityProtocolTerminal context, string name, Key cckey, out byte[] s)
        {
            // Expect result value SResult set when [ApproveCertificate] operation completes
            IssueCertificateEvent issue;
            this.QueueEvent(issue = new IssueCertificateEvent(context, name, cckey))
                .Wait()
                .ValidateSuccess();
            s = issue.SResult;
            return issue.Certificate;
        }

        public void Publish(ISecurityProtocolTerminal context, byte[] certdata)
        {
            // Code is stowed in the result for ECAProtocol.HandleTransaction
            // Note: the [certdata] contains the exact octets passed in the
            // caboose [0x06d1] reply message.
            QueueEvent(new PublishCertificateEvent(context, certdata))
                .WaitAndValidate();
        }

        public override IEnumerable<object> QueryCertificates(object searchargument)
        {
            // A null result set throws instead of returning null.
            return (QueueEvent(new CertificateQueryEvent(searchargument)).WaitAndValidate().Results ??
                                                                            throw new ArgumentNullException());
        }

        #endregion
        #endregion
        #region Private methods

        private void Validate()
        {
            // Note: for local instance, will include requirements for domain permissions

            // Sender must be specified when activation is enabled
            if (ActivationSender == null && !DisableActivationMessageSending)
            {
                throw new ArgumentException(
                    "E2127-13: authority requires an [ActivationSender] which was not supplied.");
            }
        }

        protected override bool IsSupervisorCall(AuthoritySessionOptions options)
        {
            IExecutionContext requesting = options.RequestingContext;
            // Options must not be null, and its context may be null. The call counts as a
            // supervisor call only when the requesting context says so.
            return requesting != null && requesting.Options.IsSupervisor;
        }

        protected override CallerEntry GetContextEntry(ISecurityProtocolTerminal context)
        {
            context = context ?? throw new ArgumentNullException();
            CallerEntry centry;

            lock (Lock)
            {
                // The lookup is done under Lock, and the throw is done after the lock is released.
                _callermap.TryGetValue(context.Identifier, out centry);
            }

            if (centry == null)
            {
                throw new ArgumentException("E2164-30: caller entry not found.");
            }

            return centry;
        }

        public override object GetService(Type type)
        {
            if (type.IsAssignableFrom(GetType()))
            {
                return this;
            }

            // There is a domain access list with this. 
            // Unclear which service should connect to which.
            // No domain permissions are attached (not yet) as of 160.
            if (type.IsAssignableFrom(typeof(IObjectWithDomainPermissions)))
            {
                return Domains;
            }
            return null;
        }

        #endregion
    }
}
