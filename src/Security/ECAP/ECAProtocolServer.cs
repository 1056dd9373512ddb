/*
 * Server side of the ECAP handshake. ProcessOverride dispatches each incoming message by the
 * current state and the message type. A Commitment, or a client key assigned to
 * InjectedCommitment, starts the exchange: the server takes the client ephemeral as R1, creates
 * its own R2, derives the shared secret and answers with a Challenge. The Challenge carries R2,
 * the protection selectors, a protected certificate and the signature S2. The client's Response is
 * validated against S2, its elements are copied into the public properties, an optional
 * TicketCheckout callback runs, and a Ticket is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Security.Diagnostics;
using Security.ECAP.Elements;
using Security.ECAP.Implementation;
using Security.ECAP.Messages;
using Security.ECAP.States;
using Security.Interfaces;

namespace Security.ECAP {
    internal class ECAProtocolServer : ECAProtocolBase, IECAProtocolServer {
        public override bool IsClient {
            get { return false; }
        }

        /// <summary>
        /// Signature over the Challenge's key and certificate elements; it is kept so that the
        /// Response can be validated against it.
        /// </summary>
        public byte[] S2 { get; private set; }

        /// <summary>
        /// Result of validating the Response elements against S2.
        /// </summary>
        public byte[] S3 { get; private set; }

        public string ServiceIdentification {
            get; private set;
        }

        /// <summary>
        /// When false, a NameRequestedElement in the Response aborts processing with an exception.
        /// </summary>
        public bool EnableNameRequested {
            get; set;
        }

        public string NameRequested {
            get; private set;
        }

        public byte[] OriginalCredential {
            get; private set;
        }

        /// <summary>
        /// When non-null, it is wrapped by ProtectElements into the Ticket; the caller or the
        /// TicketCheckout callback can set it.
        /// </summary>
        public byte[] TicketPayload {
            get; set;
        }

        /// <summary>
        /// The getter returns null. Assigning a client key runs the commitment steps without a
        /// Commitment message and stores the resulting Challenge in _queuedresponse instead of
        /// returning it.
        /// </summary>
        public Key InjectedCommitment {
            get { return null; }
            set { ProcessInjectedCommitment(value); }
        }

        /// <summary>
        /// Invoked with this instance after the Response is validated and its elements extracted,
        /// but before the Ticket is built, so it can still set TicketPayload.
        /// </summary>
        public Func<ISecurityProtocolTerminal,Boolean> TicketCheckout {
            get; set;
        }

        /// <summary>
        /// Starts in ServerInitial, the state in which ProcessOverride accepts a Commitment.
        /// </summary>
        public ECAProtocolServer(IServiceProvider principal):base(principal,new ServerInitial()) {
        }

        /// <summary>
        /// The checks run in order and the first matching state/type pair wins; unmatched pairs go
        /// to the base implementation. In ServerWaitResponse, a Request and a Response are told
        /// apart only by message type.
        /// </summary>
        protected override object ProcessOverride(Object m) {
            Commitment c;
            Request f;
            Request k;
            Response o;

            if(State is ServerInitial && ((c = m as Commitment) != null))
                return ProcessCommitment(c);

            if(State is ServerWaitResponse && ((f = m as Request) != null))
                return ProcessFirstRequest(f);

            if(State is ServerWaitRequest && ((k = m as Request) != null))
                return ProcessNextRequest(k);


            if(State is ServerWaitResponse && ((o = m as Response) != null))
                return ProcessResponse(o);

            return base.ProcessOverride(m);
        }

        /// <summary>
        /// A Request arriving in place of the expected Response switches to credential negotiation:
        /// the server replies with a Status and then waits for further Requests.
        /// </summary>
        protected virtual object ProcessFirstRequest(Request request) {
            SetState(new ServerProcessFirstRequest());
            return SendCredentialStatus();
        }

        /// <summary>
        /// Builds a Status whose single element is the protected list. That list holds a sequence
        /// element, the password and cryptoki methods when ShouldAllowRetry holds, and the reason
        /// if one is given. Leaves the server in ServerWaitRequest.
        /// </summary>
        Object SendCredentialStatus(SecurityReason reason = null) {
            var output=new List<object>();

            output.Add(CreateSequence());

            if(ShouldAllowRetry()) {
                output.Add(new Methods.PasswordMethod());
                output.Add(new Methods.CryptokiMethod());
            }

            if(reason != null)
                output.Add(reason);

            var m=new Status();
            m.Elements.Add(ProtectElements(output));

            SetState(new ServerWaitRequest());

            return m;
        }

        /// <summary>
        /// Validates the Request's elements and reads its CredentialElement, then answers with
        /// another Status carrying InvalidCredentialReason, which keeps the server in the request
        /// loop.
        /// </summary>
        Object ProcessNextRequest(Request request) {
            SetState(new ServerProcessSubsequentRequest());

            Validate(request.Elements,null);

            var e=ValidatedElements.GetElement<CredentialElement>();

            Common.Log.Debug("TODO: validate: {0}",e.Password == null ? null : "***");

            return SendCredentialStatus(new Reason.InvalidCredentialReason());
        }

        /// <summary>
        /// Validates the Commitment, loads the client's ephemeral public key as R1 and records it
        /// for deletion on dispose, then continues with the shared commitment steps.
        /// </summary>
        Object ProcessCommitment(Commitment m) {
            SetState(new ServerStarted());

            Validate(m.Elements,null);

            R1=CaptureToDiscard(LoadKey(m.GetElement<ClientEphemeralElement>()));

            return ProcessCommitmentContinue();
        }

        void ProcessInjectedCommitment(Key r1) {
            SetState(new ServerStarted());

            R1=r1;

            _queuedresponse=ProcessCommitmentContinue();
        }

        /// <summary>
        /// Order matters: R2 must exist before CalculateSharedSecret, which accepts ServerStarted.
        /// After the move to ServerCommitmentOK, which is not an AcceptSecret state, a second
        /// secret computation would throw.
        /// </summary>
        Object ProcessCommitmentContinue() {
            R2=CreateEphemeral();

            CalculateSharedSecret();

            SetState(new ServerCommitmentOK());

            var m=new Challenge();

            // The server ephemeral public key is added to the Challenge as-is, outside
            // ProtectElements.
            var publickeyelements=new[] {
                new ServerEphemeralElement {
                    RawData=R2.RawData
                    }
            };

            // The sequence and the local certificate are sent wrapped by ProtectElements.
            var publiccertificateelements=new List<Element>();

            publiccertificateelements.Add(CreateSequence());
            publiccertificateelements.Add(new CertificateElement(Local.GetEncodedCertificate()));

            m.Elements.AddRange(publickeyelements);

            // Emits a selector element only for requested protection methods; see
            // GenerateProtectionSelector.
            m.Elements.AddRange(GenerateProtectionSelector());

            m.Elements.Add(ProtectElements(publiccertificateelements));

            // Signs the plain key element together with the unwrapped certificate elements,
            // passing R1 and R2 alongside; the result is kept as S2 for checking the Response.
            S2=SignElements(R1,publickeyelements.Concat(publiccertificateelements),R2,null);

            m.Elements.Add(new ImplicitSignature {
                RawData=S2
                });

            SetState(new ServerWaitResponse());

            return m;
        }

        /// <summary>
        /// Ends in ServerReady with a Ticket. The Ticket holds the protected TicketPayload when one
        /// is set, and no elements otherwise.
        /// </summary>
        Object ProcessResponse(Response response) {
            if(!(State is ServerWaitResponse))
                throw new InvalidOperationException("E3507-22: ECAP response was unexpected in state ["+State+"].");

            SetState(new ServerProcessResponse());

            S3=Validate(response.Elements,S2);
            ExtractResponseElements();

            if(TicketCheckout != null) {
                SetState(new ServerTicketCheckout());
                TicketCheckout(this);
            }

            SetState(new ServerTicketPrepare());

            var m=new Ticket();

            if(TicketPayload != null) {
                var ticket=new TicketPayloadElement {
                    Payload=TicketPayload
                    };

                m.Elements.Add(ProtectElements(new[] {ticket}));
            }

            SetState(new ServerReady());

            return m;
        }

        /// <summary>
        /// Certificate and sequence elements are skipped, three known kinds fill properties, and
        /// any other element only logs a warning. A name request throws unless EnableNameRequested
        /// is set, aborting the Response before the Ticket is built.
        /// </summary>
        void ExtractResponseElements() {
            foreach(var i in ValidatedElements) {
                if((i is CertificateElement) || (i is SequenceElement))
                    continue;

                ServiceIdentificationElement e;
                NameRequestedElement f;
                OriginalCredentialElement g;

                if((e=i as ServiceIdentificationElement) != null)
                    ServiceIdentification=e.ID;
                else if((f = i as NameRequestedElement) != null) {
                    if(EnableNameRequested)
                        NameRequested=f.QualifiedName;
                    else
                        throw new InvalidOperationException("E2268-11: ECAP name-requested is not supported by this instance.");
                }
                else if((g = i as OriginalCredentialElement) != null)
                    OriginalCredential=g.EncodedCredential;
                else
                    Warning("W2268-10: ECAP response element ["+i+"] was unused.");
            }
        }
    }
}
