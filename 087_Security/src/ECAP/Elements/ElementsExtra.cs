using System;
using Common;
using Security.Serialization;
using Serialization;

namespace Security.ECAP.Elements {
    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_Credential)]
    internal class CredentialElement:Element {
        /// <summary>
        /// Plain-text field; the server only logs it masked.
        /// </summary>
        [BERSerialization(1)]
        public String Password;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_ServiceIdentification)]
    internal class ServiceIdentificationElement:Element {
        [BERSerialization(1)]
        public String ID;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_NameRequested)]
    internal class NameRequestedElement:Element {
        [BERSerialization(1)]
        public String QualifiedName;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_TicketPayload)]
    internal class TicketPayloadElement:Element {
        [BERSerialization(1)]
        public Byte[] Payload;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAPv2_ActivationCode)]
    internal class ActivationCodeElement:Element {
        [BERSerialization(1)]
        public String ActivationCode;
    }
}
