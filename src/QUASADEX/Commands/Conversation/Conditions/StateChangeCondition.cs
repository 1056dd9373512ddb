/*
 * Conversation kind condition for state changes, with no members of its own.
 */
namespace QUASADEX.Commands.Conversation.Conditions
{
	public class StateChangeCondition : QUASADEX.Commands.Conversation.ConversationKindCondition
	{
	}
}
