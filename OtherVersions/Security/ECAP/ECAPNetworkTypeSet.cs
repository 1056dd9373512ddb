/*
 * Supplies the fixed list of ECAP element, message, reason and method types through ITypeSet.
 * GetTypes hands back the same static array on every call.
 */
using System;
using System.Collections.Generic;
using Common;
using Security;
using Security.ECAP.Elements;
using Security.ECAP.Messages;
using Security.Methods;
using Security.Methods.Symmetric;
using Security.Reason;

namespace Security.ECAP
{
	public class ECAPNetworkTypeSet : ITypeSet
	{
		/// <summary>
		/// The declared length of 42 must equal the number of initializers, or the compiler rejects
		/// the array, so adding a type means raising the count. Base types such as Element,
		/// SecurityReason, SecurityMethod and ProtectionMethod are listed alongside each of their
		/// derived types.
		/// </summary>
		private static readonly Type[] _types = new Type[42]
		{
			typeof(ImplicitSignature),
			typeof(Element),
			typeof(PublicKeyElement),
			typeof(ClientEphemeralElement),
			typeof(ServerEphemeralElement),
			typeof(CertificateElement),
			typeof(IssuedCertificateElement),
			typeof(ElementCollection),
			typeof(ProtectedElement),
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
			typeof(Commitment),
			typeof(Challenge),
			typeof(Response),
			typeof(Ticket),
			typeof(Request),
			typeof(Status),
			typeof(Publish),
			typeof(Error),
			typeof(SecurityReason),
			typeof(InvalidSubscriberNameReason),
			typeof(ActivationCodeRequiredReason),
			typeof(CertificateIssueReason),
			typeof(InvalidCredentialReason),
			typeof(SecurityMethod),
			typeof(PasswordMethod),
			typeof(CryptokiMethod),
			typeof(ProtectionMethod),
			typeof(AesCbcHmacSha256ProtectionMethod),
			typeof(AesGcmProtectionMethod)
		};

		/// <summary>
		/// Returns the shared array itself, typed as IEnumerable&lt;Type&gt;, not a copy.
		/// </summary>
		public IEnumerable<Type> GetTypes()
		{
			return _types;
		}
	}
}
