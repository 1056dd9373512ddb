/*
 * Declares data-only element classes that can sit in the List<Object> fields of ElementCollection
 * and the Message classes. Every concrete class carries its own SecuritySerializationIdentifier,
 * and every field carries a numbered BERSerialization attribute. Nothing here has behaviour beyond
 * holding fields. The abstract bases let subclasses share fields: BinaryElement gives RawData to
 * the key and signature classes, and SubscriberElement gives Name to its two subclasses.
 */
using System;
using System.Collections.Generic;
using Security.Serialization;
using Serialization;

namespace Security.ECAP.Elements {
    /// <summary>
    /// RawData is field 1 for every key and signature subclass. Those subclasses add no fields, so
    /// only their class-level identifier tells them apart.
    /// </summary>
    public abstract class BinaryElement:Element {
        [BERSerialization(1)]
        public Byte[] RawData;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Certificate)]
    internal class CertificateElement:Element {
        [BERSerialization(1)]
        public byte[] EncodedCertificate;

        /// <summary>
        /// Leaves EncodedCertificate null until it is assigned.
        /// </summary>
        public CertificateElement() {
        }

        /// <summary>
        /// Keeps a reference to the caller's array rather than a copy, so later writes to that
        /// array show through this element.
        /// </summary>
        public CertificateElement(byte[] buffer) {
            EncodedCertificate=buffer;
        }
    }

    /// <summary>
    /// This is the empty root of the element hierarchy and adds no fields of its own.
    /// </summary>
    public abstract class Element {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Collection)]
    public sealed class ElementCollection:Element {
        /// <summary>
        /// Typed as List&lt;Object&gt;, so it accepts any object, not only Element instances, and
        /// nothing here checks what is added. It starts empty rather than null.
        /// </summary>
        [BERSerialization(1)]
        public List<Object> Elements=new List<object>();
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.IssuedCertificate)]
    internal class IssuedCertificateElement:Element {
        [BERSerialization(1)]
        public byte[] EncodedCertificate;

        public IssuedCertificateElement() {
        }

        /// <summary>
        /// As with CertificateElement, the buffer is stored by reference and is not copied.
        /// </summary>
        public IssuedCertificateElement(byte[] buffer) {
            EncodedCertificate=buffer;
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.OriginalCredential)]
    internal class OriginalCredentialElement:Element {
        [BERSerialization(1)]
        public byte[] EncodedCredential;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Protected)]
    internal class ProtectedElement:Element {
        /// <summary>
        /// Defaults to this method name unless set otherwise.
        /// </summary>
        [BERSerialization(1)]
        public String Method="UBU";

        /// <summary>
        /// Has no default, so it stays null until assigned, unlike Method.
        /// </summary>
        [BERSerialization(2)]
        public Byte[] EncipheredContent;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ProtectionSelector)]
    public class ProtectionSelectorElement:Element {
        /// <summary>
        /// The value 1 selects the AES protection method; no other value is acted on.
        /// </summary>
        [BERSerialization(1)]
        public Int64 Identifier;
    }

    /// <summary>
    /// Adds nothing to BinaryElement. The three classes below it differ only in their identifiers.
    /// </summary>
    public abstract class PublicKeyElement:BinaryElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ClientEphemeralElement)]
    internal class ClientEphemeralElement:PublicKeyElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ServerEphemeralElement)]
    internal class ServerEphemeralElement:PublicKeyElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.AnonymousAlphaElement)]
    internal class AnonymousAlphaElement:PublicKeyElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.RequestedClassElement)]
    public class RequestedClassElement:Element {
        [BERSerialization(1)]
        public string ClassIdentifier;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.SequenceElement)]
    internal class SequenceElement:Element {
        [BERSerialization(1)]
        public Int64 Number;
    }

    /// <summary>
    /// Like PublicKeyElement, this is only a grouping over RawData for the two signature classes
    /// below.
    /// </summary>
    public abstract class SignatureElement:BinaryElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ImplicitSignature)]
    internal class ImplicitSignature:SignatureElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.ImplicitCertificateCompletionValue)]
    internal class ImplicitCertificateCompletionValue:SignatureElement {
    }

    /// <summary>
    /// Name is field 1 for both subscriber subclasses, which add nothing else.
    /// </summary>
    public abstract class SubscriberElement:Element {
        [BERSerialization(1)]
        public String Name;
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.EmailSubscriberElement)]
    internal class EmailSubscriberElement:SubscriberElement {
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.IXNETROSubscriberElement)]
    internal class IXNETROSubscriberElement:SubscriberElement {
    }
}
