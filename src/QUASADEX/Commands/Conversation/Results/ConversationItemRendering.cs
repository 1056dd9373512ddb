/*
 * Conversation item rendering type with no members of its own.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	public class ConversationItemRendering
	{
	}
}
