/*
 * Conversation manager status: conversation count, state and journal, rendered by
 * ConversationToHtmlConverter.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConversationToHtmlConverter")]
	public class ConversationManagerStatusResult
	{
		public int NumberOfConversations;

		public QUASADEX.ObjectState State;

		public object Journal;
	}
}
