/*
 * Row describing one conversation, tagged for ConversationToHtmlConverter. Fields marked
 * HtmlHiddenCell, such as the URIs, keys, channel and actions, are flagged as hidden cells. The
 * remaining fields carry no such mark.
 */
namespace QUASADEX.Commands.Conversation.Results
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConversationToHtmlConverter")]
	public class ConversationItemResult
	{
		/// <summary>
		/// The header is tagged as an action link with the cfslhtml: scheme and the command text
		/// conversation read #URI.
		/// </summary>
		[QUASADEX.Attributes.HTML.HtmlActionLinkAttribute("cfslhtml:", "conversation read #URI")]
		public string Header;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public System.Collections.Generic.List<object> Kinds;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string NamespaceURI;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string StorageURI;

		/// <summary>
		/// Participants and Kinds have no initializer and start null.
		/// </summary>
		public System.Collections.Generic.List<QUASADEX.Commands.Conversation.Results.ConversationParticipantStatus> Participants;

		public int NumberOfEntries;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string CurrentURI;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string ManifestURI;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string ContentURI;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public QUASADEX.Commands.Workspace.ActionCommandDescriptor[] Actions;

		public long ID;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string Key;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public System.DateTime LastModified;

		public QUASADEX.Commands.BinaryIdentifier PublicationKey;

		public System.DateTime PublicationTime;

		public QUASADEX.Commands.BinaryIdentifier ContentKey;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public object Channel;

		public object Sender;

		public QUASADEX.ObjectState State;

		public object DebugState;

		/// <summary>
		/// Hidden, yet the header's link text names it as #URI.
		/// </summary>
		[QUASADEX.Attributes.HtmlHiddenCell]
		public string URI;

		[QUASADEX.Attributes.HtmlHiddenCell]
		public string IconResource;
	}
}
