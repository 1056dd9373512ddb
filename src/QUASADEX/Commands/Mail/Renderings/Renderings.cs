/*
 * Holds the data for two mail workspace renderings, both handed to the same HTML converter name:
 * one for a whole message with its senders, recipients, content and attachments, and one for a
 * header line.
 */
using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Mail.Results;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Mail.Renderings
{
	/// <summary>
	/// Displays a mail message content block
	/// </summary>
	[HtmlConverter("MailMessageToHtmlConverter")]
	public class MailContentRendering : WorkspaceRendering
	{
		public String                               MessageIdentifier;
		public String                               MessageURI;
		public MailRecipientSpecifier[]             Senders;
		public MailRecipientSpecifier[]             Recipients;
		public Object                               Content;
		public MailMessageAttachmentResult[]        Attachments;
	}

	[HtmlConverter("MailMessageToHtmlConverter")]
	public class MailHeaderRendering : WorkspaceRendering
	{
		public Object            Title;
		public String            URI;
		/// <summary>
		/// Senders starts as an empty list here, unlike the arrays in the content rendering, which
		/// stay null until assigned.
		/// </summary>
		public List<Object>      Senders = new List<object>();
	}
}
