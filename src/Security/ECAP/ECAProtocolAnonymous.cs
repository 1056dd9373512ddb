using System.Collections.Generic;
using System.Linq;

using Common;

using Security.Reason;
using Security.ECAP.Messages;
using Security.ECAP.Elements;
using Security.ECAP.States;
using Security.Exceptions;
using Security.Interfaces.Principals;
using Security.Methods;

namespace Security.ECAP
{
    /// <summary>
    /// Security protocol client (subscriber side) of the ECAP protocol. 
    /// </summary>
    internal class ECAProtocolAnonymous : ECAProtocolClient
    {
        /// <summary>
        /// Properties of the first request transmitted to the
        /// activation authority.
        /// </summary>
        public string RequestedClass { get; set; }

        public string SubscriberName { get; set; }

        /// <summary>
        /// The ephemeral key is created when the challenge arrives. It is kept because installing
        /// the issued certificate needs it together with the completion value.
        /// </summary>
        public Key Alpha { get; private set; }

        private string _ac;

        public string ActivationCode
        {
            get
            {
                return _ac;
            }

            set
            {
                // This value is read by SendRequest when Start runs in the activation state, so it
                // must be set before that call.
                if (State is CanSetActivationCode)
                {
                    _ac = value;
                }
                else
                {
                    throw new System.InvalidOperationException("activation code cannot be set in state " + State + ".");
                }
            }
        }

        public ISecurityPrincipal NewPrincipal { get; private set; }

        private string _password;

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (State is CanSetPassword)
                {
                    _password = value;
                }
                else
                {
                    throw new System.InvalidOperationException("password cannot be set in state " + State + ".");
                }
            }
        }

        /// <summary>
        /// These read the lists from the last status. Before any status arrives, both lists are
        /// null and OfType throws.
        /// </summary>
        public bool AcceptActivationCode => _reasons.OfType<ActivationCodeRequiredReason>().Any();

        public bool CertificateIssue => _reasons.OfType<CertificateIssueReason>().Any();

        public bool AcceptPassword => _options.OfType<PasswordMethod>().Any();

        private List<SecurityReason> _reasons;

        private List<SecurityMethod> _options;

        public ECAProtocolAnonymous(System.IServiceProvider principal) : base(principal, 0)
        {
        }

        /// <summary>
        /// Override to implement starting the protocol.
        /// </summary>
        /// <returns>Optional request.</returns>
        protected override object StartOverride()
        {
            // Both prompt states send a Request. SendRequest chooses the password or
            // activation-code element from the current state.
            if (State is AnonymousActivation)
            {
                return SendRequest();
            }
            else if (State is AnonymousPassword)
            {
                return SendRequest();
            }
            else
            {
                return base.StartOverride();
            }
        }

        /// <summary>
        /// Handles process input from the authority.
        /// </summary>
        /// <param name="m">Input from authority.</param>
        /// <returns>Optional response.</returns>
        protected override object ProcessOverride(object m)
        {
            // A status is accepted after the first request or after a later one, so a repeated
            // activation-code prompt is handled the same way as the first.
            if ((State is AnonymousRequestSent || State is AnonymousFirstRequest) && m is Status status)
            {
                return ProcessStatus(status);
            }
            else if (State is AnonymousPublishWait && m is Ticket ticket)
            {
                return ProcessTicket(ticket);
            }
            else
            {
                return base.ProcessOverride(m);
            }
        }

        /// <summary>
        /// When the challenge is received from the remote server send the first request.
        /// </summary>
        protected override object OnChallengeReceived()
        {
            return SendInitialRequest();
        }

        /// <summary>
        /// Create the first request sent to the remote authority.
        /// </summary>
        /// <returns>Request.</returns>
        /// <exception cref="PrivateKeyRequiredException">Protocol entity does not have a private key.</exception>
        private object SendInitialRequest()
        {
            // A new ephemeral key is made for each initial request, which replaces any earlier
            // Alpha.
            Alpha = CreateEphemeral();

            Message r;

            /* 
             * Fill out the first request with the user name and alpha value. Request 
             * the specified class if one was requested.
             */
            IEnumerable<Element> e = new Element[] 
            {
                new EmailSubscriberElement() { Name = SubscriberName },
                new AnonymousAlphaElement () { RawData = Alpha.RawData} 
            };

            // The class element is sent only when one was asked for. The name and alpha are always
            // sent.
            if (RequestedClass != null)
            {
                e = e.Concat(new RequestedClassElement[] { new RequestedClassElement() { ClassIdentifier = RequestedClass } });
            }

            r = Construct(typeof(Request), e.ToArray());

            /* Move to the next state. */
            SetState(new AnonymousFirstRequest());

            return r;
        }

        private object SendRequest()
        {
            List<object> l = new List<object>();

            /* Construct and reply the response with the OTP or the activation code. */
            if (State is AnonymousPassword)
            {
                l.Add(new CredentialElement() { Password = Password });
            }
            else
            {
                l.Add(new ActivationCodeElement() { ActivationCode = ActivationCode });
            }

            Message r = Construct(typeof(Request), l.ToArray());

            SetState(new AnonymousRequestSent());

            return r;
        }
        
        /// <summary>
        /// Process the status elements from the remote authority.
        /// </summary>
        /// <param name="status">Status message.</param>
        /// <returns>Optional response.</returns>
        private object ProcessStatus(Status status)
        {
            /* Collect the status elements. */
            Validate(status.Elements);

            /* Handle the status message. */
            _reasons = ValidatedElements.OfType<SecurityReason>().ToList();
            _options = ValidatedElements.OfType<SecurityMethod>().ToList();

            // The state is set before the branches run, so an unhandled status leaves the client
            // in AnonymousResponseProcess when the exception is thrown.
            SetState(new AnonymousResponseProcess());

            // The order sets precedence. A password option wins over an activation-code reason,
            // and both win over a certificate issue in the same status.
            if (AcceptPassword)
            {
                SetState(new AnonymousPassword());
                return null;
            }
            else if (AcceptActivationCode)
            {
                SetState(new AnonymousActivation());
                return null;
            }
            else if (CertificateIssue)
            {
                SetState(new AnonymousReceiveCertificate());

                // Exactly one issued certificate and one completion value are required. Otherwise
                // GetElement throws after the state has already moved to
                // AnonymousReceiveCertificate.
                IssuedCertificateElement e = ValidatedElements.GetElement<IssuedCertificateElement>();

                /* The private key in alpha is ignored. */
                ImplicitCertificateCompletionValue v = ValidatedElements.GetElement<ImplicitCertificateCompletionValue>();

                NewPrincipal = GetService<IPrincipalCertificates>().InstallCertificate(e.EncodedCertificate, Alpha, v.RawData);

                // The installed principal's certificate is published back to the authority, and
                // the client then waits for the ticket.
                Message p = Construct(typeof(Publish), new CertificateElement(NewPrincipal.GetEncodedCertificate()));

                SetState(new AnonymousPublishWait());

                return p;
            }
            else
            {
                string m = "unhandled situation, reasons " + _reasons.ToSeparatorList() + ", options " + _options.ToSeparatorList() + ".";
                throw new SecurityProtocolException(m);
            }
        }

        /// <summary>
        /// Process the ticket message from the authority.
        /// </summary>
        /// <param name="ticket">Ticket message.</param>
        private object ProcessTicket(Ticket ticket)
        {           
            /* All done, no response. Move to ready state. */
            SetState(new AnonymousReady());

            // The ticket contents are not examined. Receiving a ticket in AnonymousPublishWait
            // ends the exchange.
            return null;
        }
    }
}
