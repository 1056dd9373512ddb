/*
 * One participant's roles and identity, serialized as members 1 and 2 under its own syntax
 * identifier and rendered by ConversationToHtmlConverter.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConversationToHtmlConverter")]
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x106)]
	public class ConversationParticipantStatus
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(1L)]
		public object[] Roles;

		[QUASADEX.Attributes.SerializationSyntaxAttribute(2L)]
		public QUASADEX.Interfaces.IIdentityReference Identity;
	}
}
