/*
 * Participant list rendered by ConversationToHtmlConverter. It starts empty and grows through
 * WithParticipants.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Conversation.Results
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConversationToHtmlConverter")]
	public class ConversationParticipantStatusCollection
	{
		public System.Collections.Generic.List<object> Participants = new System.Collections.Generic.List<object>();

		/// <summary>
		/// Appends every argument in order and returns this. A null sequence makes AddRange throw.
		/// </summary>
		public QUASADEX.Commands.Conversation.Results.ConversationParticipantStatusCollection WithParticipants(System.Collections.Generic.IEnumerable<object> arguments)
		{
			this.Participants.AddRange(arguments);
			return this;
		}
	}
}
