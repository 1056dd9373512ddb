using System;
using System.Collections.Generic;

using Common;

using Security.Reason;
using Security.ECAP.Elements;
using Security.Methods;
using Security.Methods.Symmetric;
using Security.ECAP.Messages;

namespace Security.ECAP
{
    /// <summary>
    /// Type set for serializing and deserializing network protocol messages.
    /// </summary>
    public class ECAPNetworkTypeSet : ITypeSet
    {
        /// <summary>
        /// Return the supported network types.
        /// </summary>
        /// <returns>Network types.</returns>
        public IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// The network types.
        /// </summary>
        private static readonly Type[] _types = new[]
        {
            /* PEMD primitives. */
            typeof(ImplicitSignature),
            typeof(Element),
            typeof(PublicKeyElement),
            typeof(ClientEphemeralElement),
            typeof(ServerEphemeralElement),
            typeof(CertificateElement),
            typeof(IssuedCertificateElement),
            typeof(ElementCollection),
            typeof(ProtectedElement),

            /* ECAP secure elements. */
            typeof(SubscriberElement),
            typeof(EmailSubscriberElement),
            typeof(IXNETROSubscriberElement),
            typeof(ActivationCodeElement),
            typeof(AnonymousAlphaElement),
            typeof(ImplicitCertificateCompletionValue),
            typeof(CredentialElement),
            typeof(SequenceElement),
            typeof(TicketPayloadElement),
            typeof(ServiceIdentificationElement),
            typeof(RequestedClassElement),
            typeof(NameRequestedElement),
            typeof(OriginalCredentialElement),
            typeof(ProtectionSelectorElement),

            /* Messages. */
            typeof(Commitment),
            typeof(Challenge),
            typeof(Response),
            typeof(Ticket),
            typeof(Request),
            typeof(Status),
            typeof(Publish),
            typeof(Error),

            /* Reasons (status elements). */
            typeof(SecurityReason),
            typeof(InvalidSubscriberNameReason),
            typeof(ActivationCodeRequiredReason),
            typeof(CertificateIssueReason),
            typeof(InvalidCredentialReason),

            /* Security methods */
            typeof(SecurityMethod),
            typeof(PasswordMethod),
            typeof(CryptokiMethod),
            typeof(ProtectionMethod),
            typeof(AesCbcHmacSha256ProtectionMethod),
            typeof(AesGcmProtectionMethod),
        };
    }
}
