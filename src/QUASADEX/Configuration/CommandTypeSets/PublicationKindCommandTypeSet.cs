/*
 * Lists the publication kind and stereotype types, including the conversation-related ones, as a
 * plain type set with no nested sets. GetTypes is a lazy iterator, so nothing runs until the
 * sequence is enumerated. Each enumeration restarts it and yields the same 21 types in the same
 * order.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Publications;
using QUASADEX.ContentTypes;

namespace QUASADEX.Configuration.CommandTypeSets
{
	public class PublicationKindCommandTypeSet: ITypeSet
	{
		public IEnumerable<Type> GetTypes()
		{
			yield return typeof(TrustListPublicationKind);
			yield return typeof(GroupManifest);
			yield return typeof(GroupMemberCertificate);
			yield return typeof(UserInterfaceApplication);
			yield return typeof(SharedFolderPublicationStereoType);
			yield return typeof(CubeClusterManifestPublicationKind);
			yield return typeof(CubeClusterNodeTicketPublicationKind);
			yield return typeof(PairingManifestPublicationKind);
			yield return typeof(AccountingSchemePublicationStereoType);
			// StereoTypes.Conversation and StereoTypes.Routing resolve through the enclosing
			// QUASADEX namespace. The using directive for QUASADEX.StereoTypes does not bring its
			// child namespaces into scope, so these names need the partial qualification.
			yield return typeof(StereoTypes.Conversation.InvitationStereoType);
			yield return typeof(StereoTypes.Conversation.AccountingTransferStereoType);
			yield return typeof(StereoTypes.Routing.ServiceRoutingPublication);
			yield return typeof(ChatPublicationStereoType);
			yield return typeof(StereoTypes.Conversation.ConversationPublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationInvitationPublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationAnnotationPublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationPrivateStatePublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationTerminationPublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationMailMessagePublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationFundsTransferPublicationKind);
			yield return typeof(StereoTypes.Conversation.ConversationStatusPublicationKind);
		}
	}
}
