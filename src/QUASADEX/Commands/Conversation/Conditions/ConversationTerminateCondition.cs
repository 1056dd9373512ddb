/*
 * Conversation kind condition for termination, with no members of its own.
 */
namespace QUASADEX.Commands.Conversation.Conditions
{
	public class ConversationTerminateCondition : QUASADEX.Commands.Conversation.ConversationKindCondition
	{
	}
}
