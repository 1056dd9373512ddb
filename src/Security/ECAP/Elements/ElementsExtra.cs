/*
 * Declares more data-only Element subclasses. Each has exactly one numbered field and its own
 * SecuritySerializationIdentifier, and none has any behaviour. Every field is a string except
 * Payload, which is a byte array.
 */
using System;
using Common;
using Security.Serialization;
using Serialization;

namespace Security.ECAP.Elements {
    [BERProtocolSerialization(SecuritySerializationIdentifier.CredentialElement)]
    internal class CredentialElement:Element {
        /// <summary>
        /// Plain-text field; the server only logs it masked.
        /// </summary>
        [BERSerialization(1)]
        public String Password;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ServiceIdentificationElement)]
    internal class ServiceIdentificationElement:Element {
        [BERSerialization(1)]
        public String ID;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.NameRequestedElement)]
    internal class NameRequestedElement:Element {
        [BERSerialization(1)]
        public String QualifiedName;
    }

    /// <summary>
    /// Payload has no default and stays null until assigned. It holds raw bytes rather than a
    /// string, unlike the other fields in this namespace block.
    /// </summary>
    [BERProtocolSerialization(SecuritySerializationIdentifier.TicketPayloadElement)]
    internal class TicketPayloadElement:Element {
        [BERSerialization(1)]
        public Byte[] Payload;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ActivationCodeElement)]
    internal class ActivationCodeElement:Element {
        [BERSerialization(1)]
        public String ActivationCode;
    }
}
