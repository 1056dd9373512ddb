using System;
using System.Collections.Generic;
using Security.Serialization;
using Serialization;

namespace Security.ECAP.Elements {
    public abstract class BinaryElement:Element {
        [BERSerialization(1)]
        public Byte[] RawData;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_Certificate)]
    internal class CertificateElement:Element {
        [BERSerialization(1)]
        public byte[] EncodedCertificate;

        public CertificateElement() {
        }

        public CertificateElement(byte[] buffer) {
            EncodedCertificate=buffer;
        }
    }

    public abstract class Element {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_CompoundObject)]
    public sealed class ElementCollection:Element {
        [BERSerialization(1)]
        public List<Object> Elements=new List<object>();
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_IssuedCertificate)]
    internal class IssuedCertificateElement:Element {
        [BERSerialization(1)]
        public byte[] EncodedCertificate;

        public IssuedCertificateElement() {
        }

        public IssuedCertificateElement(byte[] buffer) {
            EncodedCertificate=buffer;
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_OriginalCredential)]
    internal class OriginalCredentialElement:Element {
        [BERSerialization(1)]
        public byte[] EncodedCredential;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_Protected)]
    internal class ProtectedElement:Element {
        /// <summary>
        /// Defaults to this method name unless set otherwise.
        /// </summary>
        [BERSerialization(1)]
        public String Method="UBU";

        [BERSerialization(2)]
        public Byte[] EncipheredContent;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_ProtectionSelector)]
    public class ProtectionSelectorElement:Element {
        /// <summary>
        /// The value 1 selects the AES protection method; no other value is acted on.
        /// </summary>
        [BERSerialization(1)]
        public Int64 Identifier;
    }

    public abstract class PublicKeyElement:BinaryElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_ClientEphemeral)]
    internal class ClientEphemeralElement:PublicKeyElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_ServerEphemeral)]
    internal class ServerEphemeralElement:PublicKeyElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAPv2_AnonymousAlpha)]
    internal class AnonymousAlphaElement:PublicKeyElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_RequestedClass)]
    public class RequestedClassElement:Element {
        [BERSerialization(1)]
        public string ClassIdentifier;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_Sequence)]
    internal class SequenceElement:Element {
        [BERSerialization(1)]
        public Int64 Number;
    }

    public abstract class SignatureElement:BinaryElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAP_ImplicitSignature)]
    internal class ImplicitSignature:SignatureElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAPv2_ImplicitCertificateCompletionValue)]
    internal class ImplicitCertificateCompletionValue:SignatureElement {
    }

    public abstract class SubscriberElement:Element {
        [BERSerialization(1)]
        public String Name;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAPv2_EmailSubscriber)]
    internal class EmailSubscriberElement:SubscriberElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ECAPv2_IXNETROSubscriber)]
    internal class IXNETROSubscriberElement:SubscriberElement {
    }
}
