/*
 * Gathers the outcome of sharing a namespace: a disposition state, publication key, captured
 * conversation write, invitation results, existing shares and participants, plus a title and URI,
 * rendered through the named converter.
 */
using System.Collections.Generic;
using Common;
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.Commands;
using QUASADEX.Commands.Conversation.Results;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	[HtmlConverter("NamespaceResultToHtmlConverter")]
	public class NamespaceShareResult 
	{
        public ObjectState Disposition;
		public BinaryIdentifier PublicationKey;

		public ConversationWriteResult Capture;
		public List< ConversationInviteResult> Invitations;
        public NamespaceSharingStatusCollection ExistingShares;
		public NamespaceParticipantStatusCollection Participants;

		public string Title;

		public string URI;
	}
}
