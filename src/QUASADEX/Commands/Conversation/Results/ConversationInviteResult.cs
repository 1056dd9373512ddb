/*
 * Result of a conversation invite: content and publication keys, sender, publication descriptor,
 * element state and per-recipient publication results, rendered by ConversationToHtmlConverter.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConversationToHtmlConverter")]
	public class ConversationInviteResult
	{
		public QUASADEX.Commands.BinaryIdentifier ContentKey;

		/// <summary>
		/// Starts as an empty list, with one entry per recipient publication.
		/// </summary>
		public System.Collections.Generic.List<QUASADEX.Commands.Conversation.Results.ConversationPublicationResult> Results = new System.Collections.Generic.List<QUASADEX.Commands.Conversation.Results.ConversationPublicationResult>();

		public System.DateTime LastModified;

		public QUASADEX.Interfaces.IIdentityReference Sender;

		public QUASADEX.Commands.BinaryIdentifier PublicationKey;

		public QUASADEX.Commands.Publication.PublicationDescriptor Publication;

		public QUASADEX.ObjectState ElementState;
	}
}
