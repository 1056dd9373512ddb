using System;
using System.Collections.Generic;
using System.Linq;
using Security.ECAP.Elements;
using Security.ECAP.Messages;
using Security.ECAP.States;
using Security.Interfaces;

namespace Security.ECAP {
    /// <summary>
    /// Client role of the handshake: it sends its ephemeral key in the Commitment, checks the
    /// server's certificate and signature in the Challenge, answers with its own certificate and
    /// signature in the Response, and is ready when the Ticket arrives.
    /// </summary>
    internal class ECAProtocolClient : ECAProtocolBase, IECAProtocolClient {
        public override bool IsClient {
            get { return true; }
        }

        /// <summary>
        /// Signature the server sent in the Challenge; the client's signature answers it.
        /// </summary>
        public byte[] S2 { get; private set; }

        public string ServiceIdentification {
            get; set;
        }

        public string NameRequested {
            get; set;
        }

        public byte[] OriginalCredential {
            get; set;
        }

        public byte[] TicketPayload {
            get; private set;
        }

        /// <summary>
        /// A protection selector other than 0 is offered to the server in the Commitment.
        /// </summary>
        public ECAProtocolClient(IServiceProvider principal, long protectionselector) : base(principal, new ClientInitial()) {
            if(protectionselector != 0)
                AddRequestedSelector(protectionselector);
        }

        protected override object StartOverride() {
            if(!(State is ClientInitial))
                return base.StartOverride();

            R1 = CreateEphemeral();

            var m = new Commitment();
            m.Elements.Add(new ClientEphemeralElement { RawData = R1.RawData });
            m.Elements.AddRange(GenerateProtectionSelector());

            SetState(new ClientStarted());

            return m;
        }

        protected override object ProcessOverride(object m) {
            if(State is ClientStarted && m is Challenge challenge)
                return ProcessChallenge(challenge);

            if(State is ClientResponseSent && m is Ticket ticket)
                return ProcessTicket(ticket);

            return base.ProcessOverride(m);
        }

        object ProcessChallenge(Challenge challenge) {
            // The server key is needed first: the certificate arrives protected under the secret.
            R2 = LoadKey(challenge.GetElement<ServerEphemeralElement>());

            CalculateSharedSecret();

            S2 = Validate(challenge.Elements);

            if(S2 == null)
                throw new Exceptions.SecurityProtocolException("ECAP challenge carries no signature.");

            SetState(new ClientChallengeProcessed());

            return OnChallengeReceived();
        }

        /// <summary>
        /// Answers the Challenge; a role that asks the server for something else overrides it.
        /// </summary>
        protected virtual object OnChallengeReceived() {
            SetState(new ClientResponsePrepare());

            var elements = new List<Element> {
                CreateSequence(),
                new CertificateElement(Local.GetEncodedCertificate())
            };

            if(ServiceIdentification != null)
                elements.Add(new ServiceIdentificationElement { ID = ServiceIdentification });

            if(NameRequested != null)
                elements.Add(new NameRequestedElement { QualifiedName = NameRequested });

            if(OriginalCredential != null)
                elements.Add(new OriginalCredentialElement { EncodedCredential = OriginalCredential });

            var m = new Response();

            m.Elements.Add(ProtectElements(elements));
            m.Elements.Add(new ImplicitSignature {
                RawData = SignElements(R1, elements, R2, S2)
            });

            SetState(new ClientResponseSent());

            return m;
        }

        object ProcessTicket(Ticket ticket) {
            SetState(new ClientTicketProcess());

            Validate(ticket.Elements);

            TicketPayload = ValidatedElements.OfType<TicketPayloadElement>().Select(_ => _.Payload).FirstOrDefault();

            SetState(new ClientReady());

            return null;
        }
    }
}
