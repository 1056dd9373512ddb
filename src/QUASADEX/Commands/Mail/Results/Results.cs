/*
 * Declares the results that mail commands return: mail box message lists, message rows, read and
 * status results, attachment and header collections, and send and import outcomes. The two
 * collection classes expose their rows through GetRecords by returning the stored list or array
 * itself. The message row class uses HTML attributes to choose which fields become visible cells,
 * which stay hidden, and how the title links to commands that open the message by its URI. Counts
 * such as MessageCount and AttachmentCount are separate fields and are not computed from the
 * collections.
 */
using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.Commands;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Mail.Elements;

namespace QUASADEX.Commands.Mail.Results
{
	/// <summary>
	/// A rendering of a collection of mail box messages
	/// </summary>
	[HtmlConverter("MailMessageToHtmlConverter")]
	public class MailBoxMessageCollection : RecordSource<MailBoxMessageResult>
	{
		public String                    FolderPath;
		public String                    MailBoxURI;
		public List<MailBoxMessageResult>        Messages = new List<MailBoxMessageResult>();

        public MailBoxMessageCollection()
        {
        }

		/// <summary>
		/// Returns the live Messages list rather than a copy, so rows added after the call show up
		/// when the result is enumerated again. An empty list yields no records.
		/// </summary>
		public override IEnumerable<Object> GetRecords()
		{
			return this.Messages;
		}
	}

    /// <summary>
    /// Contains the string representation of a direct mail box typically used to reference a message within
    /// a single command
    /// </summary>
    public class MailBoxMessageDirectResult
    {
        /// <summary>
        /// ID is Int32 here, while the message row result's ID is Int64.
        /// </summary>
        public object   MailBox;
        public Int32    ID;
        public Object   MessageObject;
        public DateTime SendTime;
        public DateTime ReceiveTime;
    }

    /// <summary>
    /// Represents a message found in a mail box managed by a mail exchanger
    /// </summary>
    [HtmlConverter("MailMessageToHtmlConverter")]
    [HtmlDataRowClassName("MailBoxMessageTableRow")]
    [HtmlHeaderRowClassName("MailBoxMessageTableHeader")]
    public class MailBoxMessageResult
    {
        [HtmlCellClass("MessageID")]
        public Int32                        Index;

        /// <summary>
        /// The link template uses #MessageURI and the data-item-uri attribute is taken from
        /// MessageURI, so MessageURI must be filled for the title to open the message.
        /// </summary>
        [HtmlCellClass("MessageTitle SelectionCheckBoxBefore")]
        [HtmlActionLink(@"cfslhtml:", @"
            workspace rendering #MessageURI; 
            mail read message #MessageURI format none mark as seen
        ")]
        [HtmlAttributePropertyCell("data-item-uri", "MessageURI")]
        public String                       Title;

        [HtmlCellClass("HandleNumber")]
        public Int64                        ID;

        [HtmlCellClass("Senders")]
        public MailRecipientSpecifier[]     Senders;

        [HtmlCellClass("Recipients")]
        public MailRecipientSpecifier[]     Recipients;

        [HtmlCellClass("SendTime")]
        public DateTime                     SendTime;

        [HtmlCellClass("ReceiveTime")]
        public DateTime                     ReceiveTime;

        [HtmlHiddenCell()]
        [HtmlCellClass("Format")]
        public Object                       Format;

        [HtmlHiddenCell()]
        public ContentSpecifier             Body;

        [HtmlHiddenCell()]
        public MailMessageAttachmentCollection Attachments;

        [HtmlHiddenCell()]
        public MailMessageRelationResult[]  Relations;

        [HtmlCellClass("MessageFlags")]
        public Int32                        Flags;

        [HtmlHiddenCell()]
        public String                       MailBoxURI;

        [HtmlHiddenCell()]
        public String                       MessageURI;

        [HtmlHiddenCell()]
        public String                       MessageIdentifier;

        [HtmlCellClass("MessageState")]
        public ObjectState                  State;

        /// <summary>
        /// These last three fields carry no HTML attributes, unlike every field above them.
        /// </summary>
        public String                       DebugState;

        public String                       IconResource;

        public BinaryIdentifier             ContentKey;
    }

    [HtmlConverter("MailMessageToHtmlConverter")]
    [HtmlDecorator("MailDecorationManager")]
	public class MailBoxReadResult
	{
		public MailBoxResultFormat   Format;
		public String                SourceURI;
		/// <summary>
		/// MessageCount is an independent field, so it need not equal the number of entries in
		/// MessageCollection.
		/// </summary>
		public Int32                 MessageCount;
        public MailBoxMessageCollection MessageCollection;
		public String                OwnerName;
		public String                FolderName;
	}

	public class MailBoxStatusCollection: RecordSource<MailBoxStatusResult>
	{
		public MailBoxStatusResult[]           Items;

		/// <summary>
		/// Returns Items exactly as stored, so an unassigned Items comes back as null.
		/// </summary>
		public override IEnumerable<Object> GetRecords()
		{
			return this.Items;
		}
	}

    [HtmlConverter("MailRecipientToHtmlConverter")]
    public class MailBoxStatusResult
    {
        public Int64                   ID;
        public String                  URI;
        public ObjectState             State;
        public Object                  Implementation;
        public Object                  Owner;
        public MailRecipientSpecifier  Sender;
        public String                  FolderName;
    }

    [HtmlConverter("MailMessageToHtmlConverter")]
    public class MailImportResult
    {
        /// <summary>
        /// Both lists start null, unlike the list fields initialized in the other results.
        /// </summary>
        public List<Object>                  Items;
        public List<QUASADEX.Commands.Catalog.CatalogAttachResult> Writes;
    }

	/// <summary>
	/// One or more attachment descriptors
	/// </summary>
	[HtmlConverter("MailMessageToHtmlConverter")]
	public class MailMessageAttachmentCollection : WorkspaceRendering
	{
		/// <summary>
		/// AttachmentCount is set separately and is not derived from the length of Items.
		/// </summary>
		public Int32                          AttachmentCount;
		public MailMessageAttachmentResult[]  Items;
		public NamespaceResultCollection      Namespace;
	}

	/// <summary>
	/// A descriptor of a mail message attachment
	/// </summary>
	public class MailMessageAttachmentResult
	{
		public String  Name;
		public Object  Kind;
		public Object  ContentType;
		public Int64   FileSize;
	}

	/// <summary>
	/// Describes a message header
	/// </summary>
	[HtmlConverter("MailMessageToHtmlConverter")]
	public class MailMessageHeaderCollection : WorkspaceRendering
	{
		public MailMessageHeaderResult[] Headers;
	}

	/// <summary>
	/// Describes a message header
	/// </summary>
	public class MailMessageHeaderResult
	{
		public String Label;
		public Object Value;
	}

    public class MailMessageProperties
    {
        public string                   MessageURI;
        public string                   MessageID;
        public DateTime                 PublicationTime;
        public Object                   Implementation;
        public ObjectState              State;
    }

    public class MailMessageRelationResult
    {
        public String RelationKind;
        public String Identifier;
    }

    /// <summary>
    /// A result of adoption and return to mail-room
    /// </summary>
    [HtmlConverter("MailRecipientToHtmlConverter")]
	public class MailMessageSendResult
	{
		public ObjectState                              Disposition;
		public String                                   MessageURI;
		public String                                    ContentNamespaceURI;
		/// <summary>
		/// Identifiers starts empty, so a send result with no identifiers still yields a non-null
		/// list.
		/// </summary>
		public List<MailMessageIdentifier>              Identifiers = new List<MailMessageIdentifier>();
	}

	public class MailMessageValidationStatus
	{
		public String      Rule;
		public ObjectState State;
		public Object      Error;
	}
}
