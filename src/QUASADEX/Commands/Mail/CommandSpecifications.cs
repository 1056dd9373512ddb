/*
 * Declares the mail command objects that the syntax specifications fill in. Each grammar clause
 * either assigns a public field or calls one of the class's private Add or Set methods, and those
 * methods append to lists created with the object. The send commands gather recipients, body
 * parts, attachments and options this way. The router control command collects rules and settings
 * into one ordered Elements list, and the recipient types carry an address, a display name and
 * routing data.
 */
using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.StereoTypes;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Mail.Results;
using QUASADEX.Commands.Mail.Parameters;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Mail.Renderings;
using Common;

namespace QUASADEX.Commands.Mail
{
	/// <summary>
	/// Send message to one or more mail recipients
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        Recipient = 
        (
            email . AddRecipient(MakeString($)) .
        |
            IdentitySpecifier . AddRecipient($) .
        |
            MailRecipientSpecifier . AddRecipient($) .
        );

        Action = LabelSyntax . AddAction($) . ;

        {
            AS IdentitySpecifier . Actor = $ .
        |
            FROM IdentitySpecifier . Sender = $ .
        |
            SENDER MailRecipientSpecifier . Sender = $ .
        |
            SUBJECT LabelSyntax . Header = $ .
        |
            TO Recipient { ',' Recipient }
        |
            BODY 
            (
                NamespacePathSpecifier . AddBody($) .
            |
                ContentSpecifier . AddBody($) .
            )
        |
            ATTACHMENT 
            (
                NamespacePathSpecifier . AddAttachment($) .
            )
        |
            ACTION Action { ',' Action }
        |
            WITH
            (
                MESSAGE LabelSyntax . SelectedMessage = $ .
            )
        |
            BOX MailBoxSpecifier . MailBox = $ . 
        |
            REPLY LabelSyntax . OriginalMessage = $ .
        |
            FORWARD LabelSyntax . OriginalMessage = $ Relation = MakeString('forward') .
        |
            ORIGINAL LabelSyntax . OriginalMessage = $ .
        |
            RELATION LabelSyntax . Relation = $ .
        |
            DESTINATION NamespacePathSpecifier . Destination = $ .
        }
    ")]
	public class MailMessageSendCommand : MailCommand
	{
		// Each of these fields is set by one grammar clause and stays null when that clause is
		// absent. REPLY and ORIGINAL fill only OriginalMessage, while FORWARD also sets Relation
		// to the string made from 'forward', so Relation is what tells a forward from a reply.
		public object                               Actor;
		public object                               Sender;
		public object                               Header;
		public object                               Identifier;
		public object                               SelectedMessage;
		public object                               MailBox;
		public object                               OriginalMessage;
		public object                               Relation;
		public object                               Destination;

		// The lists are created with the object, so the Add methods below never meet null, and a
		// command with no TO or BODY clause still has empty lists rather than null ones.
		public List<object>                         Recipients   = new List<object>();
		public List<object>                         Body         = new List<object>();
		public List<object>                         Attachments  = new List<object>();
		public List<MailMessageReferenceElement>    References   = new List<MailMessageReferenceElement>();
		public List<object>                         Actions      = new List<object>();

		// These are the actions the grammar names. Each call appends, so TO a, b adds two
		// recipients in the order written, and repeated clauses build up entries rather than
		// replace them.
		void AddBody(  object b )        => this.Body.Add(b);
		void AddRecipient( object r )    => this.Recipients.Add(r);
		void AddAttachment( object a )   => this.Attachments.Add(a);
		void AddAction( object argument) => this.Actions.Add(argument);
	}

	/// <summary>
	/// Converts a file or namespace object into a MIME encoded
    /// form consisting of a MIME header and base64-encoded content
    /// </summary>
	public class MailPrepareContentCommand : MailCommand
	{
		public object Content;
	}

	/// <summary>
	/// Converts an expression to a message recipient
	/// </summary>
	[HtmlConverter("MailRecipientToHtmlConverter")]
	public class MailRecipientDescriptor : Specifier, IObjectWithStereoType
	{
		/// <summary>
		/// Specifiers is typed to network recipient specifiers, so the SMTP, CUBE or MTNS forms fit
		/// but RoutedMailRecipientSpecifier, which derives directly from MailRecipientSpecifier,
		/// does not.
		/// </summary>
		public Object Principal;
		public NetworkMailRecipientSpecifier[] Specifiers;

		/// <summary>
		/// This is an explicit interface implementation, so GetKind is reachable only through an
		/// IObjectWithStereoType reference, and each call returns a new stereotype instance.
		/// </summary>
		StereoType IObjectWithStereoType.GetKind() => new MailRecipientDescriptorStereoType();
	}

	/// <summary>
	/// A recipient of a mail message, containing at a minimum an address, but typically containing
	/// implementation-specific information
	/// </summary>
	[HtmlConverter("MailRecipientToHtmlConverter")]
	public abstract class MailRecipientSpecifier : Specifier
	{
		/// <summary>
		/// Tags 1, 2 and 3 number Address, DisplayName and RoutingInformation within this type.
		/// None of the derived specifiers shown adds tagged fields of its own.
		/// </summary>
		[SerializationSyntax(1)]
		public string Address;
		[SerializationSyntax(2)]
		public string DisplayName;

		/// <summary>
		/// Uses the runtime type name, so an SmtpMailRecipientSpecifier with Address x prints
		/// SmtpMailRecipientSpecifier(x). DisplayName and routing data are left out, and a null
		/// Address prints as empty parentheses.
		/// </summary>
		public override string ToString() 
		{
			return GetType().Name + "(" + Address + ")";
		}

		/// <summary>
		/// Appends to this same instance and returns it for chaining, so the caller's object
		/// changes as well. List.AddRange throws ArgumentNullException when elements is null, and
		/// duplicate entries are kept.
		/// </summary>
		public MailRecipientSpecifier WithRoutingInformation(IEnumerable<object> elements )
		{
			this.RoutingInformation.AddRange(elements);
			return this;
		}

		/// <summary>
		/// This is the target of the AddRouting action in the SmtpMailRecipientSpecifier grammar,
		/// which adds one MailRelaySettingsElement for each WITH clause. Being protected keeps it
		/// callable from that subclass.
		/// </summary>
		[Common.GeneratorIgnore]
		protected void AddRouting( object argument )
		{
			this.RoutingInformation.Add(argument);
		}

		/// <summary>
		/// The list is created with the object, so both routing methods append without a null
		/// check, and entries stay in the order they were added.
		/// </summary>
		[SerializationSyntax(3)]
		public List<Object> RoutingInformation = new List<object>();
	}

	/// <summary>
	/// Resolves the argument into a mail participant identifier
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        {
            email . Argument = MakeString($) .
        |
            MailRecipientSpecifier . Argument = $ .
        |
            identifier-with-suffix . Argument = $ .
        |
            ExpressionSyntax . Argument = $ .
        |
            FOR SEND . Intent = MakeString($) .
        }
    ")]
	public class MailResolveCommand : MailCommand, ICommandWithResult
	{
		/// <summary>
		/// Argument may end up as a string from MakeString, a recipient specifier, an identifier or
		/// an expression, so readers must check its runtime type. Intent is set only by FOR SEND.
		/// </summary>
		public object Argument;
		public object Context;
		public object Intent;
	}

	/// <summary>
	/// Superclass of all mail routing commands
	/// </summary>
	public abstract class MailRouterCommand : MailCommand
	{
	}

	/// <summary>
	/// Controls mail routing by updating the mail router
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        {
            ADD MailRoutingRule . AddElement($) .
        |
            SET 
            (
                INTERACTOR IdentitySpecifier . SetInteractor($) .
            |
                LOG NamespacePathSpecifier . SetLogDirectory($) .
            |
                MailRouterParameter . AddElement($) .
            )
        }
    ")]
	public class MailRouterControlCommand : MailRouterCommand
	{
		/// <summary>
		/// Holds every ADD and SET clause in parse order as one mixed list. Routing rules and
		/// router parameters go in as they are, while interactor and log directory values are
		/// wrapped so that a reader can tell them apart by type.
		/// </summary>
		public List<object> Elements = new List<object>();

		void AddElement( object argument)            => this.Elements.Add(argument);
		/// <summary>
		/// The wrapper is the only thing that marks the argument as an interactor or a log
		/// location. Without it, the raw value would look like any other element in the list.
		/// </summary>
		void SetInteractor( object argument)         => this.Elements.Add( new Routing.MailInteractorSetting() { Interactor   = argument });
		void SetLogDirectory( object argument)       => this.Elements.Add( new Routing.MailLogDirectorySetting() { Location    = argument });
	}

	/// <summary>
	/// Returns the current state of the mail router
	/// </summary>
	public class MailRouterGetCommand : MailRouterCommand
	{
	}

	/// <summary>
	/// Describes a remote mail server to which messages are typically sent for
	/// exchange
	/// </summary>
	public class MailServerDescriptor
	{
		public String   HostName;
		public Int32    Port;
		public Boolean  SupportsECAP;
	}

	/// <summary>
	/// Sends a message over SMTP
	/// </summary>
	[SyntaxSpecificationAttribute(@"
    
        Recipient = SmtpMailRecipientSpecifier . AddRecipient($) . ;

        Via = LabelSyntax . AddVia($) . ;

        {
            FROM SmtpMailRecipientSpecifier . Sender = $ .
        |
            TO Recipient { ',' Recipient }
        |
            VIA Via { ',' Via }
        |
            SUBJECT LabelSyntax . Subject = $ .
        |
            BODY ContentSpecifier . AddBody($) .
        |
            ATTACH 
            (
                NamespacePathSpecifier . AddAttachment($) .
            |
                ContentSpecifier . AddAttachment($) .
            )
        |
            IDENTIFIER LabelSyntax . Identifier = $ .
        |
            AS IdentitySpecifier . Interactor = $ .
        |
            REQUIRE CREDENTIAL LabelSyntax . RequireCredential = $ .
        |
            ALLOW UNPROTECTED LabelSyntax . AllowUnprotected = $ .
        |
            HANDLE number . Message = MakeLong($) .
        }
    ")]
	public class SmtpMailMessageSendCommand : MailCommand
	{
        /// <summary>
        /// The list fields below are still initialized, because field initializers run before this
        /// empty constructor body.
        /// </summary>
        public SmtpMailMessageSendCommand()
        {
        }

		/// <summary>
		/// Sender and Recipients are typed to SmtpMailRecipientSpecifier, matching the grammar,
		/// which accepts only that specifier after FROM and TO.
		/// </summary>
		public SmtpMailRecipientSpecifier           Sender;
		public List<SmtpMailRecipientSpecifier>     Recipients   = new List<SmtpMailRecipientSpecifier>();
		public List<Object>                         Body         = new List<Object>();
		public List<Object>                         Attachments  = new List<Object>();
		public List<Object>                         Via          = new List<Object>();
		/// <summary>
		/// Message is set only by HANDLE, through MakeLong. The other Object fields keep the raw
		/// value from their clause.
		/// </summary>
		public Object                               Message;
		public Object                               Subject;
		public Object                               Identifier;
		public Object                               Interactor;
		public Object                               RequireCredential;
        public Object                               AllowUnprotected;
        public Object                               Credential;

		/// <summary>
		/// Each method appends in clause order, so VIA a, b gives Via two entries, and several BODY
		/// or ATTACH clauses add up rather than replace earlier ones.
		/// </summary>
		void AddRecipient( SmtpMailRecipientSpecifier recipient )   => this.Recipients.Add(recipient);
		void AddAttachment( object argument )                       => this.Attachments.Add(argument);
		void AddBody( object argument)                              => this.Body.Add(argument);
		void AddVia( object argument)                               => this.Via.Add(argument);
	}

	/// <summary>
	/// Returns a list of outgoing SMTP servers that may be used for message relay
	/// by the specified sender
	/// </summary>
	public class SmtpMailOutgoingServerGetCommand : MailCommand
	{
		public Object Sender;
	}
}
