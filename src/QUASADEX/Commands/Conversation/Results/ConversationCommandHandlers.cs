/*
 * Declares the result shapes produced for conversation commands: field containers, several tagged
 * by name with an HtmlConverter or HtmlDecorator. The collection types derive from RecordSource<T>
 * and return their list itself from GetRecords, so a list left unassigned yields null. ChatResult
 * gathers one conversation's URI and state with its invite, read, write and access-control results
 * as separate members.
 */
namespace QUASADEX.Commands.Conversation.Results
{
    using System;
    using System.Collections.Generic;
    using Common;
    using QUASADEX.Interfaces;
    public class ChatItemResult
    {
        public IIdentityReference Author;
        public object Content;
        public DateTime ChangeTime;
        public long Sequence;
        /// <summary>
        /// Sequence orders an item within its conversation. FromSelf separates the reader's own
        /// items from others'.
        /// </summary>
        public bool FromSelf;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    [QUASADEX.Attributes.HtmlDecorator("ChatDecorationManager")]
    public class ChatReadResult
    {
        /// <summary>
        /// The address of the conversation being read
        /// </summary>
        public String URI;
        public object Title;
        public String StorageURI;
        public String SNURI;
        public DateTime First;
        public DateTime Last;
        /// <summary>
        /// The list of items of unread content
        /// </summary>
        public List<ChatItemResult> Items = new List<ChatItemResult>();
        public String TransactionKey;
        public object InviteResult;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    public class ChatResult
    {
        /// <summary>
        /// The URI of the conversation being operated on
        /// </summary>
        public String ConversationURI;
        /// <summary>
        /// ChatResult nests the invite, read and write results, and each may stay null if not
        /// assigned.
        /// </summary>
        public ObjectState ConversationState;
        public String NamespaceURI;
        public ConversationInviteResult Invited;
        public ChatReadResult Read;
        public ChatWriteResult Written;
        public QUASADEX.Commands.Security.Results.AccessControlChangeResult Security;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    public class ChatWriteResult
    {
        public String TransactionKey;
    }
    /// <summary>
    /// Items has no initializer, so GetRecords returns null until it is assigned.
    /// </summary>
    public class ConversationChannelCollection : RecordSource<ConversationChannelStatus>
    {
        public List<ConversationChannelStatus> Items;
        public override IEnumerable<object> GetRecords()
        {
            return Items;
        }
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    public class ConversationChannelSpecifier : Specifier
    {
        public object Catalog;
        public object Identity;
        public string ChannelIdentifier;
        public List<QUASADEX.Commands.Publication.PublicationIdentityRole> Roles;
    }
    public class ConversationChannelStatus
    {
        public BinaryIdentifier Anchor;
        public String CatalogURI;
        public IIdentityReference Actor;
        public String Identifier;
        public DateTime LastReceived;
        public Int32 NumberOfMessageReceived;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    [QUASADEX.Attributes.HtmlDecorator("ConversationDecorationManager")]
    public class ConversationCollectionResult : RecordSource<ConversationItemResult>
    {
        /// <summary>
        /// Items and Actions are initialized, so a result with nothing in it yields empty lists
        /// rather than null.
        /// </summary>
        public List<ConversationItemResult> Items = new List<ConversationItemResult>();
        public List<QUASADEX.Commands.Workspace.Actions.WorkspaceActionDescriptor> Actions = new List<QUASADEX.Commands.Workspace.Actions.WorkspaceActionDescriptor>();
        public override IEnumerable<object> GetRecords()
        {
            return Items;
        }
        public String URI;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    public class ConversationContentRendering
    {
        public object Content;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    public class ConversationElementProperties
    {
        public String URI;
        public ObjectState State;
        public DateTime PublicationTime;
        public object Implementation;
    }
    [QUASADEX.Attributes.HtmlConverter("ConversationToHtmlConverter")]
    public class ConversationEntryCollection : RecordSource<ConversationItemResult>
    {
        /// <summary>
        /// Entries has no initializer, so GetRecords returns null until it is assigned.
        /// </summary>
        public List<ConversationItemResult> Entries;
        public override IEnumerable<object> GetRecords()
        {
            return Entries;
        }
        public String URI;
        public object Header;
    }
    public class ConversationEntryResult
    {
        public object Header;
        /// <summary>
        /// Kinds, EventTime, Descriptor, MessageURI and Implementation carry HtmlHiddenCell, while
        /// PublicationTime and the other fields carry no such mark.
        /// </summary>
        [QUASADEX.Attributes.HtmlHiddenCell()]
        public object[] Kinds;
        [QUASADEX.Attributes.HtmlHiddenCell()]
        public DateTime EventTime;
        public DateTime PublicationTime;
        public BinaryIdentifier ContentKey;
        public object State;
        public object Sender;
        public ConversationParticipantStatus[] Participants;
        [QUASADEX.Attributes.HtmlHiddenCell()]
        public QUASADEX.Commands.Publication.PublicationDescriptor Descriptor;
        public object Origins;
        /// <summary>
        /// The link template refers to #MessageURI, the field marked HtmlHiddenCell below.
        /// MessageURI therefore feeds the action link rendered for MessageID.
        /// </summary>
        [QUASADEX.Attributes.HTML.HtmlActionLink("cfslhtml:", @"
            workspace rendering #MessageURI
        ")]
        public object MessageID;
        [QUASADEX.Attributes.HtmlHiddenCell()]
        public string MessageURI;
        public String NamespaceURI;
        [QUASADEX.Attributes.HtmlHiddenCell()]
        public object Implementation;
        public String X3591;
        public String X3598;
    }
    public class ConversationIndicationCollection : RecordSource<ConversationIndicationResult>
    {
        public List<ConversationIndicationResult> Items;
        public override IEnumerable<object> GetRecords()
        {
            return Items;
        }
        /// <summary>
        /// The list is created on the first call. Each item is then appended, and the same
        /// collection is returned for chaining.
        /// </summary>
        public ConversationIndicationCollection WithItem(ConversationIndicationResult item)
        {
            Items = Items ?? new List<ConversationIndicationResult>();
            Items.Add(item);
            return this;
        }
    }
    public class ConversationIndicationResult
    {
        public object Header;
        /// <summary>
        /// CommandTypeName is kept as a string rather than a Type.
        /// </summary>
        public string CommandTypeName;
    }
}
