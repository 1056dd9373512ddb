/*
 * Conversation kind condition for invites, with no members of its own.
 */
namespace QUASADEX.Commands.Conversation.Conditions
{
	public class ConversationInviteCondition : QUASADEX.Commands.Conversation.ConversationKindCondition
	{
	}
}
