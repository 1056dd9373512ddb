/*
 * Runs the authority side of the ECAP certificate exchange as a state machine. The first request
 * must carry one email subscriber name and one anonymous alpha key. The authority then either
 * sends an activation code and demands it back, or issues an implicit certificate at once. After
 * issuing, a Publish carrying the subscriber's certificate is passed to the authority service and
 * answered with an empty Ticket.
 */
using Common;

using Security.Interfaces.Authorities;
using Security.ECAP.Elements;
using Security.ECAP.Messages;
using Security.Reason;
using Security.ECAP.States;

namespace Security.ECAP
{
    /// <summary>
    /// Security protocol server (authority side) of the ECAP protocol. 
    /// </summary>
    internal class ECAProtocolAuthority : ECAProtocolServer
    {
        /// <summary>
        /// Taken from an optional RequestedClassElement in the first request, and stays null when
        /// none is sent.
        /// </summary>
        public string RequestedClass { get; private set; }

        public SubscriberElement SN { get; private set; }

        /// <summary>
        /// Name returned by the authority service for the subscriber, not the name that was sent;
        /// activation and issuing use it.
        /// </summary>
        public string SubscriberName { get; private set; }

        /// <summary>
        /// The subscriber's ephemeral value from the first request, passed to the authority service
        /// when issuing.
        /// </summary>
        public Key Alpha { get; private set; }

        /// <summary>
        /// Set when the first request triggered an activation code, so ProcessNextRequest demands a
        /// matching ActivationCodeElement.
        /// </summary>
        public bool IsActivationRequired { get; set; }

        public ECAProtocolAuthority(System.IServiceProvider principal) : base(principal)
        {
        }

        /// <summary>
        /// Handles process input from the subscriber.
        /// </summary>
        /// <param name="m">Input from subscriber.</param>
        /// <returns>Optional response.</returns>
        protected override object ProcessOverride(object m)
        {
            /* If this is the first request then process it. */
            if (State is AuthorityWaitRequest && m is Request requestFirst)
            {
                // Switching state first means a rejected code leaves the protocol in
                // AuthorityProcessSubsequentRequest, so the retry also reaches ProcessNextRequest.
                // For example, a wrong code gets another ActivationCodeRequiredReason status, and
                // the right code then issues the certificate and moves to AuthorityReady.
                SetState(new AuthorityProcessSubsequentRequest());

                return ProcessNextRequest((Request) m);
            }
            else if (State is AuthorityProcessSubsequentRequest)
            {
                // The message is cast without a type test, so only Request messages are expected
                // in this state.
                return ProcessNextRequest((Request)m);
            }
            else if (State is AuthorityCanPublish && m is Publish publish)
            {
                return ProcessPublish(publish);
            }
            else
            {
                return base.ProcessOverride(m);
            }
        }

        /// <summary>
        /// Process the first request sent by the subscriber.
        /// </summary>
        /// <param name="request">Request message.</param>
        protected override object ProcessFirstRequest(Request request)
        {
            // This state remains if the subscriber name is rejected, because the error path
            // returns before any other state change.
            SetState(new AuthorityProcessFirstRequest());

            /* Process request message. */
            Validate(request.Elements);

            foreach (object o in ValidatedElements)
            {
                // These elements are read after the loop; sequence elements are accepted but not
                // used here.
                if (o is SubscriberElement || o is AnonymousAlphaElement || o is SequenceElement)
                {
                    /* Handled directly below. */
                }
                else if (o is RequestedClassElement)
                {
                    RequestedClass = ((RequestedClassElement) o).ClassIdentifier;
                }
                else
                {
                    Warning("W2211-15: authority request element [" + o + "] was ignored.");
                }
            }

            /* 
             * Check if the subscriber name is valid; if not then return the invalid subscriber name
             * status element; do not change the state.
             */
            SN = ValidatedElements.GetElement<SubscriberElement>();
            
            // GetElement throws unless exactly one element of the type is present, so a request
            // without a name or alpha fails before any reply.
            Alpha = LoadKey(ValidatedElements.GetElement<AnonymousAlphaElement>());

            if (!ValidateSubscriberName(SN))
            {
                return CreateError(new InvalidSubscriberNameReason());
            }

            object r;

            // State goes back to AuthorityWaitRequest to await the request that carries the code.
            if (GetService <IPrincipalAuthority> ().IsActivationRequired(this, SubscriberName))
            {
                IsActivationRequired = true;
                GetService<IPrincipalAuthority>().SendActivationCode(this, SubscriberName);
                r = Construct(typeof(Status), new ActivationCodeRequiredReason());
                SetState(new AuthorityWaitRequest());
            }
            else
            {
                r = IssueCertificate();
            }

            return r;
        }

        /// <summary>
        /// Handles processing the subsequent requests.
        /// </summary>
        /// <param name="request">Request message.</param>
        /// <returns>Optional response message.</returns>
        private object ProcessNextRequest(Request request)
        {
            Validate(request.Elements);

            if (IsActivationRequired)
            {
                ActivationCodeElement a = ValidatedElements.GetElement<ActivationCodeElement>();

                // A wrong code repeats the same status and leaves the state unchanged.
                if (!GetService<IPrincipalAuthority>().ValidateActivationCode(this, a.ActivationCode))
                {
                    return Construct (typeof (Status), new ActivationCodeRequiredReason());
                }
            }

            return IssueCertificate();
        }

        private object IssueCertificate()
        {
            // The service fills completion, which the subscriber combines with its alpha key to
            // finish the implicit certificate.
            ICertificate ic = GetService<IPrincipalAuthority>().Issue(this, SubscriberName, Alpha, out byte[] completion);

            Message r = Construct(typeof(Status), new CertificateIssueReason(), new IssuedCertificateElement(ic.GetBytes()),
                new ImplicitCertificateCompletionValue() { RawData = completion });

            SetState(new AuthorityReady());

            return r;
        }

        private bool ValidateSubscriberName(SubscriberElement sn)
        {
            // Only email subscriber elements are accepted; the service returns null for a rejected
            // name.
            if (sn is EmailSubscriberElement)
            {
                SubscriberName = GetService<IPrincipalAuthority>().ValidateSubscriberName(this, sn.Name);

                if (SubscriberName != null)
                {
                    return true;
                }
            }

            return false;
        }

        private object ProcessPublish(Publish publish)
        {
            Validate(publish.Elements);

            CertificateElement c = ValidatedElements.GetElement<CertificateElement>();

            GetService<IPrincipalAuthority>().Publish(this, c.EncodedCertificate);

            // The Ticket carries no elements, and AuthorityPublished ends the exchange.
            Message r = Construct(typeof(Ticket));

            SetState(new AuthorityPublished());

            return r;
        }
    }
}
