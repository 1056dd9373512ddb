/*
 * Conversation kind condition for pending journal entries, with no members.
 */
namespace QUASADEX.Commands.Conversation.Conditions
{
	public class JournalPendingCondition : QUASADEX.Commands.Conversation.ConversationKindCondition
	{
	}
}
