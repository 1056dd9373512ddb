/*
 * Declares the parsed forms of the conversation commands. Each class's SyntaxSpecification grammar
 * names the fields it assigns and the methods it calls as clauses match, with $ as the matched
 * value. Braced grammars let clauses repeat in any order, so list members collect every occurrence
 * while a repeated scalar clause keeps the last value. Keyword flags are stored as MakeLong(1) and
 * stay null when the keyword is absent. Every command except ChatCommand derives from the empty
 * ConversationCommand base, and fields with no grammar clause are not filled by parsing.
 */
namespace QUASADEX.Commands.Conversation
{
    using QUASADEX.Commands.Database.Parameters;
    [Common.SyntaxSpecification(@"
        {
            OPEN ConversationSpecifier . Affected = $ .
        |
            '~' ConversationSpecifier . Affected = $ SetDefault = MakeLong(1) .
        |
            START . CreateIf = MakeLong(1) .
        |
            WRITE ContentSpecifier . AddContent($) .
        |
            ATTACH NamespacePathSpecifier . AddContent($) .
        |
            READ . Read = MakeLong(1) .
        |
            INVITE IdentitySpecifier . AddToInvite($) .
        |
            REMOVE IdentitySpecifier . AddToRemove($) .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            TITLE TitleElement . AddItem($) .
        |
            DESCRIPTION DescriptionElement . AddItem($) .
        |
            SET
            (
                DEFAULT . SetDefault = MakeLong(1) .
            )
        |
            BEFORE TimeSpecifierSyntax . Before = $ .
        |
            AFTER TimeSpecifierSyntax . After = $ .
        |
            TOP ExpressionSyntax . RowCount = $ .
        |
            SKIP ExpressionSyntax . SkipCount = $ .
        |
            FORWARD . Direction = MakeString($) .
        |
            BACKWARD . Direction = MakeString($) .
        }
    ")]
    public class ChatCommand : ICommandBase, ICommandWithResult
    {
        /// <summary>
        /// Contents takes both WRITE content and ATTACH namespace paths, so one list mixes content
        /// specifiers and paths in the order they were written.
        /// </summary>
        public System.Collections.Generic.List<object> Contents = new System.Collections.Generic.List<object>();
        public System.Collections.Generic.List<object> ToInvite = new System.Collections.Generic.List<object>();
        public System.Collections.Generic.List<object> ToRemove = new System.Collections.Generic.List<object>();
        /// <summary>
        /// Items takes both TITLE and DESCRIPTION elements in written order, so a title and a
        /// description are told apart only by their element type.
        /// </summary>
        public System.Collections.Generic.List<object> Items = new System.Collections.Generic.List<object>();
        /// <summary>
        /// These adders are private and nothing in the class calls them. The grammar's AddContent,
        /// AddToInvite, AddToRemove and AddItem actions name them.
        /// </summary>
        void AddContent(object argument) => Contents.Add(argument);
        void AddToInvite(object argument) => ToInvite.Add(argument);
        void AddToRemove(object argument) => ToRemove.Add(argument);
        void AddItem(object argument) => Items.Add(argument);
        public object Actor;
        public object Catalog;
        /// <summary>
        /// Affected is set by either OPEN or '~'. The '~' form also sets SetDefault, so it matches
        /// OPEN followed by SET DEFAULT.
        /// </summary>
        public object Affected;
        /// <summary>
        /// CreateIf, Read and SetDefault act as flags. They hold MakeLong(1) when START, READ, '~'
        /// or SET DEFAULT matched, and null otherwise. No clause sets them to 0.
        /// </summary>
        public object CreateIf;
        public object Read;
        public object SetDefault;
        /// <summary>
        /// Direction holds a string made from the FORWARD or BACKWARD keyword. If both appear, the
        /// later one wins.
        /// </summary>
        public object Direction;
        public object Before;
        public object After;
        /// <summary>
        /// SkipCount comes from SKIP and RowCount from TOP. Both keep the ExpressionSyntax result
        /// as a plain object.
        /// </summary>
        public object SkipCount;
        public object RowCount;
        /// <summary>
        /// TransactionKey and Pagination have no grammar clause and stay unset after parsing.
        /// </summary>
        public string TransactionKey;
        public RecordSetPaginationParameters Pagination;
    }
    /// <summary>
    /// Represents the conversation channel started command that is used to create a connection to a bus
    /// </summary>
    [Common.SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Actor = $ .
        |
            VIA LabelSyntax . Channel = $ .
        |
            CREATE . CreateIf = MakeLong(1) .
        }
    ")]
    public class ConversationChannelOpenCommand : ConversationCommand
    {
        /// <summary>
        /// Channel comes from VIA. CreateIf is MakeLong(1) only when CREATE appears.
        /// </summary>
        public object Actor;
        public object Channel;
        public object CreateIf;
    }
    /// <summary>
    /// Base class for commands that manage communications between a 
    /// bus and the participating services
    /// </summary>
    public abstract class ConversationCommand : ICommandBase
    {

    }
    /// <summary>
    /// A source can be a translated identifier, a number as a long, the result of a nested command
    /// after FROM, or a namespace path. Each one is appended to Sources. FOR MAIL sets Origin to a
    /// string made from the keyword.
    /// </summary>
    [Common.SyntaxSpecification(@"
        {
            identifier-with-suffix . WithSource(Translate($)) .
        |
            number . WithSource(MakeLong($)) .
        |
            FROM ICommandWithResult . WithSource($) .
        |
            NamespacePathSpecifier . WithSource($) .
        |
            FOR
            (
                MAIL . Origin = MakeString($) .
            )
        }
    ")]
    public class ConversationImportCommand : ConversationCommand, ICommandBase
    {
        public System.Collections.Generic.List<object> Sources = new System.Collections.Generic.List<object>();
        /// <summary>
        /// Actor has no clause in this grammar.
        /// </summary>
        public object Actor;
        /// <summary>
        /// Sources is re-created when it has been set to null, since the field is public. The
        /// argument is then appended, and the same instance is returned so calls can chain.
        /// </summary>
        public ConversationImportCommand WithSource(object argument)
        {
            Sources = Sources ?? new System.Collections.Generic.List<object>();
            Sources.Add(argument);
            return this;
        }
        public object Origin;
    }
    /// <summary>
    /// The Element sub-rule lets a braced, comma-separated list add several publication elements at
    /// once. For example, {a, b} calls WithItem twice. Plain elements and Anchor also go to Items.
    /// TO fills ToInvite and EXCLUDE fills ToExclude.
    /// </summary>
    [Common.SyntaxSpecification(@"
        Element = PublicationElement . WithItem($) . 
        ;

        {
            OPEN ConversationSpecifier . Affected = $ .
        |
            TO IdentitySpecifier . AddRecipient($) .
        |
            EXCLUDE IdentitySpecifier . AddExclude($) .
        |
            PublicationElement . WithItem($) .
        |
            '{' Element { ',' Element } '}'
        |
            Anchor . WithItem($) .
        }
    ")]
    public class ConversationInviteCommand : ConversationCommand, QUASADEX.Interfaces.ICommandWithPublicationItems
    {
        public object Actor;
        /// <summary>
        /// Items is created in the constructor rather than inline. Its public setter can replace it
        /// with null, which is why WithItem guards against that.
        /// </summary>
        public System.Collections.Generic.List<object> Items { get; set; }
        public System.Collections.Generic.List<object> ToInvite = new System.Collections.Generic.List<object>();
        public System.Collections.Generic.List<object> ToExclude = new System.Collections.Generic.List<object>();
        public object Affected;
        public ConversationInviteCommand()
        {
            Items = new System.Collections.Generic.List<object>();
        }
        /// <summary>
        /// WithRecipient is the public, chainable counterpart of the private AddRecipient. Both
        /// append to ToInvite.
        /// </summary>
        public ConversationInviteCommand WithRecipient(object recipient)
        {
            ToInvite.Add(recipient);
            return this;
        }
        public ConversationInviteCommand WithItem(object argument)
        {
            Items = Items ?? new System.Collections.Generic.List<object>();
            Items.Add(argument);
            return this;
        }
        /// <summary>
        /// AddItem drops the instance that WithItem returns.
        /// </summary>
        public void AddItem(object argument) => WithItem(argument);
        void AddRecipient(object argument) => ToInvite.Add(argument);
        void AddExclude(object argument) => ToExclude.Add(argument);
    }
    /// <summary>
    /// The whole TO clause is optional, so Source stays null when it is omitted. Otherwise Source
    /// holds a namespace path, database or mailbox specifier.
    /// </summary>
    [Common.SyntaxSpecification(@"
        [
            TO 
            (
                NamespacePathSpecifier . Source = $ .
            |
                DatabaseSpecifier . Source = $ .
            |
                MailBoxSpecifier . Source = $ .
            )
        ]
    ")]
    public class ConversationJournalBindCommand : ConversationCommand
    {
        public object Source;
    }
    /// <summary>
    /// This is abstract, has no members and does not derive from ConversationCommand.
    /// </summary>
    public abstract class ConversationKindCondition
    {

    }
    /// <summary>
    /// A second label overwrites Argument. INCLUDE DELETED stores MakeLong(1) in IncludeDeleted.
    /// Filtering and Pagination have no clause and stay unset after parsing.
    /// </summary>
    [Common.SyntaxSpecification(@"
        {
            LabelSyntax . Argument = $ .
        |
            INCLUDE DELETED . IncludeDeleted = MakeLong(1) .
        |
            FORMAT LabelSyntax . Format = $ .
        }
    ")]
    public class ConversationListCommand : ConversationCommand, ICommandWithResult, ICommandBase, QUASADEX.Interfaces.ICommandWithTableViewSupport
    {
        public object Argument;
        public object IncludeDeleted;
        public object Format;
        public RecordSetFilteringParameters Filtering { get; set; }
        public RecordSetPaginationParameters Pagination { get; set; }
    }
    [Common.SyntaxSpecification(@"
        {
            WITH LabelSyntax . AddArgument($) .
        }
    ")]
    public class ConversationManagerGetCommand : ConversationCommand, ICommandWithResult, ICommandBase, QUASADEX.Interfaces.ICommandWithNamespaceResult
    {
        /// <summary>
        /// Arguments is declared below, but its initializer runs at construction, so the list
        /// exists before any WITH clause appends a label.
        /// </summary>
        void AddArgument(object argument) => Arguments.Add(argument);
        public System.Collections.Generic.List<object> Arguments = new System.Collections.Generic.List<object>();
    }
    /// <summary>
    /// A command used to open a conversation with other participants
    /// </summary>
    [Common.SyntaxSpecification(@"
         ConversationSpecifier . Argument = $ .
    ")]
    
    public class ConversationOpenCommand : ConversationCommand, ICommandWithResult, ICommandBase
    {
        /// <summary>
        /// The conversation to open
        /// </summary>
        public object Argument;
    }
    /// <summary>
    /// Argument is either a quoted string made with MakeString or a translated identifier. VIA is
    /// optional, so Channel may stay null.
    /// </summary>
    [Common.SyntaxSpecification(@"
        (
            general-string . Argument = MakeString($) .
        |
            identifier-with-suffix . Argument = Translate($) .
        )
        [
            VIA LabelSyntax . Channel = $ .
        ]
    ")]
    public class ConversationQualifyContactCommand : ConversationCommand
    {
        public object Argument;
        public object Channel;
        /// <summary>
        /// Format has no clause in this grammar.
        /// </summary>
        public object Format;
    }
    [Common.SyntaxSpecification(@"
        {
            ConversationSpecifier . Selector = $ .
        |
            FORMAT LabelSyntax . Format = $ .
        |
            TOP ExpressionSyntax . MaximumCount = $ .
        |
            PEEK . Peek = MakeLong(1) .
        |
            ACCEPT . Peek = MakeLong(0) .
        }
    ")]
    public class ConversationReadCommand : ConversationCommand, ICommandWithResult, ICommandBase, QUASADEX.Interfaces.ICommandWithConversationResult
    {
        public object Selector;
        public object Format;
        public object MaximumCount;
        /// <summary>
        /// Peek has three states: null when neither keyword appears, 1 for PEEK, 0 for ACCEPT.
        /// "PEEK ACCEPT" ends as 0 because the later clause overwrites.
        /// </summary>
        public object Peek;
    }
    /// <summary>
    /// KEY is optional and sets Kind to a string from the keyword. The label is required, so every
    /// parsed specifier has an Identifier.
    /// </summary>
    [Common.SyntaxSpecification(@"
        [
            KEY . Kind = MakeString($) .
        ]
        LabelSyntax . Identifier = $ .
    ")]
    
    public class ConversationSpecifier
    {
        public string Kind;
        public object Identifier;
    }
    
    [Common.SyntaxSpecification(@"
        {
            ConversationSpecifier . AddAffected($) .
        |
            REJECT . AddAction(MakeString($)) .
        |
            DELETE . AddAction(MakeString($)) .
        |
            WITH LabelSyntax . AddAction($) .
            { 
                ',' LabelSyntax . AddAction($) . 
            }
        }
    ")]
    public class ConversationStatusCommand : ConversationCommand, ICommandWithResult, ICommandBase
    {
        public System.Collections.Generic.List<object> Affected = new System.Collections.Generic.List<object>();
        /// <summary>
        /// Actions mixes keyword strings from REJECT or DELETE with label values from WITH lists.
        /// For example, "DELETE WITH a, b" yields three entries with the keyword first.
        /// </summary>
        public System.Collections.Generic.List<object> Actions = new System.Collections.Generic.List<object>();
        void AddAffected(object argument) => Affected.Add(argument);
        void AddAction(object argument) => Actions.Add(argument);
    }
    /// <summary>
    /// The command must start with either a conversation specifier or NEW. NEW assigns nothing, so
    /// a null Affected marks a new conversation. Items, a FROM source and TO recipients may follow
    /// in any order.
    /// </summary>
    [Common.SyntaxSpecification(@"
        (
            ConversationSpecifier . Affected = $ .
        |
            NEW
        )
        {
            PublicationElement . AddItem($) .
        |
            FROM ICommandWithPublicationResult . Source = $ .
        |
            TO IdentitySpecifier . WithRecipient($) .
        }
    ")]
    public class ConversationWriteCommand : ConversationCommand, ICommandWithResult, ICommandBase
    {
        public System.Collections.Generic.List<object> Items = new System.Collections.Generic.List<object>();
        /// <summary>
        /// Actor and AllowCreate have no clause in this grammar and stay unset after parsing.
        /// </summary>
        public object Actor;
        public object Affected;
        public object Source;
        public object AllowCreate;
        public System.Collections.Generic.List<object> Recipients = new System.Collections.Generic.List<object>();
        public void AddItem(object argument) => Items.Add(argument);
        /// <summary>
        /// The grammar's TO action calls this. It appends the recipient and returns the instance
        /// for chaining.
        /// </summary>
        public ConversationWriteCommand WithRecipient(object argument)
        {
            Recipients.Add(argument);
            return this;
        }
    }
}
