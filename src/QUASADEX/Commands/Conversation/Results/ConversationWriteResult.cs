/*
 * Write result listing publication results for attached items, starting as an empty list.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	public class ConversationWriteResult
	{
		public System.Collections.Generic.List<QUASADEX.Commands.Conversation.Results.ConversationPublicationResult> ItemsAttached = new System.Collections.Generic.List<QUASADEX.Commands.Conversation.Results.ConversationPublicationResult>();
	}
}
