/*
 * Outcome of publishing to one recipient: catalog URI and disposition state.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	public class ConversationPublicationResult
	{
		public QUASADEX.Interfaces.IIdentityReference Recipient;

		public string CatalogURI;

		public QUASADEX.ObjectState Disposition;
	}
}
