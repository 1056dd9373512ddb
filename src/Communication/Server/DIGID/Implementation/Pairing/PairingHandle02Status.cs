/*
 * Builds the client-visible status of a pairing and drives it through its stages.
 * PairingHandle02Status turns the current state, the stored user indications and the pairing
 * result into an OpenIdentityStatusResult, and it converts locators and acceptor credentials into
 * display records. PairingHandle03Inviter accepts the service resolver only in Initial, records
 * the invitation and providers, moves to Invitation, and builds the redirect URI.
 * PairingHandle04Acceptor moves Invitation to AcceptorSelection on an inquiry and Authentication
 * to AcceptorReady on ready-to-commit. From AcceptorReady it runs the session commitment on a
 * background Task, which stores the pairing result and queues a UserIndicationsEvent carrying a
 * redirector, followed by a CompleteWorkEvent.
 */
namespace Communication.Server.DIGID.Implementation.Pairing {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using QUASADEX;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Errors;
    using QUASADEX.Commands.Identity;
    using QUASADEX.Commands.Identity.Locators;
    using QUASADEX.Commands.Identity.Results;
    using QUASADEX.Commands.Security.Credentials;
    using QUASADEX.Exceptions;
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;
    using QUASADEX.Interfaces.Converter;
    using QUASADEX.Interfaces.Factory;
    using QUASADEX.Interfaces.Security;

    using Common;

    using Communication.Server.DIGID.Abstract;
    using Communication.Server.DIGID.Commands;


    internal abstract class PairingHandle02Status : PairingHandle01State {
        /// <summary>
        /// Holds the converted indications from the latest UserIndicationsEvent; PopulateStatus
        /// copies them into each status result.
        /// </summary>
        private List<object> _userindications;

        protected PairingHandle02Status(IExecutionTarget et) : base(et) {
            _userindications = new List<object>();
        }

        protected override void ProcessQueryStatus(QueryStatusEvent e) {
            Exception fault = null;
            // An exception from PopulateStatus is passed to Complete instead of propagating, so
            // the event is completed on both success and failure; Result stays unset on failure.
            try {
                e.Result = PopulateStatus();
            }
            catch (Exception ex) {
                fault = ex;
            }
            e.Complete(fault);
        }

        protected override void ProcessUserIndications(UserIndicationsEvent e) {
            // Clearing first makes each event replace the previous indications rather than add to
            // them; a null Indications leaves the list empty.
            _userindications.Clear();
            if (e.Indications != null) {
                foreach (var i in e.Indications) {
                    _userindications.Add(ConvertUserIndication(i));
                }
            }
        }

        private Object ConvertUserIndication(Object indication) {
            // Redirectors and ErrorInfo objects pass through unchanged; every other indication,
            // including a CredentialUserIndication, becomes an OpenIdentityIndicationResult whose
            // message is a resource identifier.
            if (indication is OpenIdentityServiceRedirector redirector)
                return redirector;
            if (indication is CredentialUserIndication)
                return new OpenIdentityIndicationResult { Message = GetIndicationResourceIdentifier(indication) };
            if (indication is ErrorInfo)
                return indication;
            return new OpenIdentityIndicationResult { Message = GetIndicationResourceIdentifier(indication) };
        }

        private String GetIndicationResourceIdentifier(Object indication) {
            // For an indication whose type is named Foo, the resource key is built from
            // "QUASADEX.R.Foo".
            return ("QUASADEX.R." + indication.GetType().Name).ToResourceIdentifier();
        }

        /// <summary>
        /// Some fields depend on the state: Providers are filled only in Invitation, Locators only
        /// in AcceptorSelection, and AuthenticationData only in Authentication when the challenge
        /// is a string, because the as-cast yields null otherwise.
        /// </summary>
        private OpenIdentityStatusResult PopulateStatus() {
            var result = new OpenIdentityStatusResult {
                PairingID = this.ID,
                Code = this.StatusCode,
                Client = this.Acceptor,
                Service = this.Inviter,
            };
            var pairingresult = this.PairingResult;
            // Both HandshakeURL and Token stay null until the commitment work has stored a pairing
            // result.
            result.HandshakeURL = pairingresult?.HandshakeURI;
            result.Token = pairingresult?.Token;
            result.UserIndications.AddRange(_userindications.ToList());
            if (this.Inviter != null) {
                result.CancelURL = this.Inviter.CancelURL;
                // This is only attempted with an inviter, and ValidateRedirectURI throws when
                // neither the inviter's RedirectURL nor RedirectURI is set; the exception then
                // reaches ProcessQueryStatus as the fault.
                result.RedirectURL = ValidateRedirectURI();
            }
            if (this.State is Invitation) {
                result.Providers = this.ProviderProposals.ToList();
            }
            else if (State is AcceptorSelection acs) {
                result.Locators = acs.Locators.Select(ConvertIdentityLocator).ToList();
            }
            else if (State is Authentication aa) {
                result.AuthenticationData = aa.Challenge as String;
            }
            return result;
        }

        protected OpenIdentityClientLocator ConvertIdentityLocator(IdentityLocator argument) {
            // Expressions in the locator are evaluated in a context that is disposed straight
            // afterwards. The evaluated copy then supplies the name, the HTML display and the
            // Kind, which is the locator's full type name.
            using (var context = Target.CreateContext()) {
                argument = (IdentityLocator) Common.ObjectFactory.GetService<IExpressionConverter>().EvaluateExpressions(context, argument);
            }
            return new OpenIdentityClientLocator {
                Name = (String) argument.Name,
                Display = Common.ObjectFactory.GetService<IHtmlConverter>().ProduceHtmlString(Target, argument),
                Kind = argument.GetType().FullName,
            };
        }

        /// <summary>
        /// For an IIdentityReference, the qualified name first fills Identifier and Display.
        /// Display is then overwritten either with the resolved principal and its key, or with the
        /// reference's own display plus its key ID and realm. Any other AccountIdentity only logs a
        /// warning and returns an empty info, so acceptance still goes ahead.
        /// </summary>
        protected OpenIdentityPrincipalInfo ConvertAcceptorInfo(CredentialOpenResult result) {
            var info = new OpenIdentityPrincipalInfo();
            if (result.AccountIdentity is IIdentityReference identity) {
                info.RoleHeading = "OpenIdentitySessionAcceptor".ToResourceIdentifier();
                info.Identifier = identity.QualifiedName;
                info.Display = identity.QualifiedName;
                if (this.TryValidateAccountIdentity(identity, out var principal)) {
                    info.Display = DigitalIdentityPanelFactory.BuildPrincipalDisplay(principal);
                    info.Items.Add(this.ConvertPrincipalKeyInfo(principal));
                }
                else {
                    info.Display = DigitalIdentityPanelFactory.BuildIdentityReferenceDisplay(identity);
                    info.Items.Add(
                        new OpenIdentityPrincipalKeyInfo {
                            KeyID = ConvertKeyIdentifier(identity.KeyID),
                            Realm = identity.Realm
                        }
                    );
                }
            }
            else {
                Warning("W2159-20: PAIR missing [AccountIdentity] in credential open result, accept anyway.");
            }
            return info;
        }

        private BinaryIdentifier ConvertKeyIdentifier(string keyid) {
            // The key ID string is Base32-decoded into bytes and wrapped in a SessionIdentifier.
            return new SessionIdentifier(Common.Base32Encoding.GetBytes(keyid), false);
        }

        private OpenIdentityPrincipalKeyInfo ConvertPrincipalKeyInfo(IPrincipalHandle p) {
            return new OpenIdentityPrincipalKeyInfo { KeyID = ConvertKeyIdentifier(p.KeyID) };
        }

        /// <summary>
        /// A conversion exception is logged as a warning rather than rethrown, and a null principal
        /// also yields false, so ConvertAcceptorInfo falls back to the identity-reference display.
        /// </summary>
        private bool TryValidateAccountIdentity(IIdentityReference reference, out IPrincipalHandle principal) {
            principal = null;
            try {
                using (var context = this.Target.CreateContext()) {
                    principal = QUASADEX.Converter.CommonConverters.SecurityConverter.ConvertToPrincipalHandle(context, reference, false);
                }
            }
            catch (Exception e) {
                Warning("W2160-15: PAIR failed to extract principal from account identity information:", e);
            }
            return (principal != null);
        }

    }

    internal abstract class PairingHandle03Inviter : PairingHandle02Status {
        private IPairingLocationResolver _resolver;
        private OpenIdentityInvitation _inviter;
        private ServiceLocator[] _servicelocators;
        private string _redirecturi;

        public override OpenIdentityInvitation Inviter {
            get {
                return _inviter;
            }
        }

        public override string RedirectURI {
            get {
                return _redirecturi;
            }
            set {
                SetRedirectURI(value);
            }
        }

        public override string UserState {
            get;
            set;
        }

        protected PairingHandle03Inviter(IExecutionTarget et) : base(et) {
        }

        /// <summary>
        /// Accepted only in Initial; in any other state the event is completed with an
        /// InvalidOperationException and the state does not change.
        /// </summary>
        protected sealed override void ProcessServiceResolver(ServiceResolverEvent e) {
            Exception fault = null;
            try {
                if (State is Initial) {
                    AssignResolver(e.Resolver);
                    SetState(new Invitation());
                }
                else {
                    throw new InvalidOperationException("E2108-06: pairing handle [" + this + "] cannot process invitation in state [" + State + "].");
                }
            }
            catch (Exception ex) {
                fault = ex;
            }
            e.Complete(fault);
        }

        protected override string ValidateRedirectURI() {
            var value = (this.Inviter?.RedirectURL) ?? (this.RedirectURI ?? throw new InvalidOperationException("E2161-12: redirect URI is not specified."));
            var nvc = new System.Collections.Specialized.NameValueCollection();
            if (this.UserState != null) {
                nvc.Add("state", this.UserState);
            }
            if (nvc.Count > 0) {
                value = value + (value.Contains("?") ? "&" : "?") + Common.UriConverter.EncodeQueryString(nvc);
            }
            return value;
        }

        private void AssignResolver(IPairingLocationResolver resolver) {
            // The invitation is validated before the locators and providers are read, and the
            // resolver's common providers are registered before its own.
            _resolver = resolver;
            _inviter = ValidateInvitation(resolver.Inviter);
            _servicelocators = resolver.Locators.ToArray();
            foreach (var provider in resolver.CommonProviders) {
                this.RegisterOpenIDProvider(provider);
            }
            foreach (var provider in resolver.Providers) {
                this.RegisterOpenIDProvider(provider);
            }
        }

        private OpenIdentityInvitation ValidateInvitation(OpenIdentityInvitation info) {
            if (info.CancelURL == null) {
                info.CancelURL = "http://" + info.Identifier + "/";
            }
            if (info.RedirectURL == null) {
                info.RedirectURL = info.CancelURL;
            }
            return info;
        }

        private void SetRedirectURI(string value) {
            _redirecturi = value;
        }
    }

    internal abstract class PairingHandle04Acceptor : PairingHandle03Inviter {
        /// <summary>
        /// Written by the commitment task on a pool thread and read when the status is built; it
        /// stays null until a commitment succeeds.
        /// </summary>
        private IdentityPairingSessionResult _pairingresult;

        public sealed override OpenIdentityPrincipalInfo Acceptor {
            get {
                // Non-null only while the current state implements IAcceptorSelected.
                return (State as IAcceptorSelected)?.Info;
            }
        }

        protected sealed override IdentityPairingSessionResult PairingResult {
            get {
                return _pairingresult;
            }
        }

        protected PairingHandle04Acceptor(IExecutionTarget et) : base(et) {
        }

        protected override void ProcessAcceptorReset(AcceptorResetEvent e) {
            // Returns to Invitation unconditionally, whatever the current state.
            SetState(new Invitation());
        }

        protected override void ProcessAcceptorInquiry(AcceptorInquiryEvent e) {
            Exception fault = null;
            var locator = new IdentityLocator[0] as IEnumerable<IdentityLocator>;
            try {
                // AcceptorSelection is also allowed, so a new identifier can replace the earlier
                // locators. A validation exception leaves the state unchanged and completes the
                // event with that fault.
                if (State is Invitation || State is AcceptorSelection) {
                    locator = ValidateAcceptorLocator(e.IdentifierOrLocator);
                    SetState(new AcceptorSelection(locator));
                }
                else {
                    throw new InvalidOperationException("E2107-24: pairing handle did not accept [" + e + "] in state [" + State + "].");
                }
            }
            catch (Exception ex) {
                fault = ex;
            }
            if (e != null) {
                e.Complete(fault);
            }
        }

        protected override void ProcessAcceptorReadyToCommit(AcceptorReadyToCommitEvent e) {
            // Only Authentication can lead to AcceptorReady, which receives the Authentication
            // state as its predecessor.
            if (State is Authentication) {
                SetState(new AcceptorReady(e.Info, State));
                return;
            }
            ReportUnhandledEvent(e);
        }

        /// <summary>
        /// In AcceptorReady the work is started on a Task and the event is left incomplete, because
        /// the Task completes it later through CompleteWorkEvent. The complete flag stops the final
        /// Complete call from running after the early return.
        /// </summary>
        protected sealed override void ProcessSessionCommitment(SessionCommitmentEvent e) {
            Exception fault = null;
            var complete = false;
            try {
                var state = State as AcceptorReady;
                if (state != null) {
                    new System.Threading.Tasks.Task(() => SessionCommitmentWork(state, e)).Start();
                    complete = true;
                    return;
                }
                throw new InvalidOperationException("E2160-20: cannot create session commitment state in [" + State + "].");
            }
            catch (Exception ex) {
                fault = ex;
            }
            if (!complete) {
                e.Complete(fault);
            }
        }

        /// <summary>
        /// Runs off the event-processing thread and hands its results back as queued events.
        /// CompleteWorkEvent is queued on both success and failure, and on success it comes after
        /// the UserIndicationsEvent.
        /// </summary>
        private void SessionCommitmentWork(AcceptorReady state, SessionCommitmentEvent e) {
            Exception fault = null;
            try {
                var req = new QUASADEX.Commands.Security.Credentials.CredentialSessionCommitmentRequest {
                    ServiceIdentifier = this.Inviter.Identifier
                };
                var response = this.OpenCredential(state, req);

                var pairingresult = response.UserIndications.OfType<IdentityPairingSessionResult>().TheOneAndOnly();
                _pairingresult = pairingresult;

                var redirector = ConvertPairingResult(pairingresult);
                QueueEvent(new UserIndicationsEvent(new object[] { redirector }));
            }
            catch (Exception ex) {
                Common.Log.CreateWarning()
                    .WithHeader("W3082-06: pairing handler [" + this + "] commitment error [" + ex.GetType().Name + "]:")
                    .WithData(ex)
                    .Submit();
                fault = ex;
            }
            QueueEvent(new CompleteWorkEvent(e, fault));
        }

        /// <summary>
        /// Three input shapes are handled. E-mail or host names are normalized and looked up
        /// through IdentitySelectCommand. Plain identifiers yield a local and a remote locator, but
        /// only for shell targets; elsewhere they yield a warning and no locators. Anything else
        /// goes to the parser. An empty result from any path throws E2108-01.
        /// </summary>
        private IEnumerable<IdentityLocator> ValidateAcceptorLocator(string argument) {
            var ids = new IdentityLocator[0] as IEnumerable<IdentityLocator>;
            argument = argument.Trim();
            if (Common.NameValidation.ValidateEmailName(argument) || Common.NameValidation.ValidateHostName(argument)) {
                argument = QUASADEX.Converter.CommonConverters.IdentityConverter.NormalizeQualifiedName(argument);
                ids = SelectIdentityLocators(argument);

            }
            else if (Common.NameValidation.ValidateIdentifier(argument)) {
                if (Target is IShellExecutionTarget) {
                    ids = new IdentityLocator[] {
						new LocalIdentityLocator { Name = argument },
                        new RemoteIdentityLocator { Name = argument },
                    };
                }
                else Warning("W2629-01: pairing did not support local identity.");
            }
            else if (!TryParseIdentityLocator(argument, out ids)) {
                throw new ArgumentException(
                    "E2107-23: unable to extract " +
                    $" a digital-identity locator from argument {argument.Quote()}."
                );
            }
            if (ids.Any() == false) {
                throw new ArgumentException(
                    "E2108-01: no identity locators found for " +
                    $"{argument.Quote()}."
                );
            }
            return ids;
        }

        private bool TryParseIdentityLocator(string argument, out IEnumerable<IdentityLocator> locator) {
            locator = (new AcceptorLocatorParser()).Parse(argument);
            // Succeeds when the parser produces at least one locator.
            return 0 < locator.Count();
        }

        private IEnumerable<IdentityLocator> SelectIdentityLocators(string argument) {
            IdentityLocatorCollection idlc;
            Target.ExecuteExtract(out idlc, new IdentitySelectCommand { Argument = argument });
            return idlc.Locators;
        }

        private OpenIdentityServiceRedirector ConvertPairingResult(IdentityPairingSessionResult pairingresult) {
            // Starts from the redirect URI, including any state parameter, adds the token as
            // "code" and, when present, the handshake URI as "hsurl".
            var uri = new Uri(ValidateRedirectURI());
            uri = Common.UriConverter.AddQueryParameter(uri, nameof(OAuthTagNames.code), pairingresult.Token);
            if (pairingresult.HandshakeURI != null) {
                uri = Common.UriConverter.AddQueryParameter(uri, nameof(OAuthTagNames.hsurl), pairingresult.HandshakeURI);
            }
            return new OpenIdentityServiceRedirector {
                URL = uri.ToString()
            };
        }
    }
}
