/*
 * Declares the credential commands that acquire, create, load, invalidate, search and report
 * status, along with the descriptor a static credential is built from and the result records these
 * commands produce. Each grammar binds parsed parts of a command line to public fields or calls a
 * helper. In EBNF terms, clauses in braces may repeat, while parenthesised alternatives separated
 * by bars pick one.
 */
#region Using Directives

using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Security.Abstract;
using QUASADEX.Interfaces;

using Common;

#endregion

namespace QUASADEX.Commands.Security.Credentials
{
	[SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Actor = $ .
        |
            REALM LabelSyntax . Location = $ .
        |
            ServiceSpecifier . ServiceRequested = $ .
        }
    ")]
	public class CredentialAcquireCommand : CredentialCommand, ICommandWithCredentialResult
	{
		public object Actor {get; set;}
		public object ServiceRequested;
		public object Location;
		/// <summary>
		/// Starts false and no clause of the grammar above sets it, so it changes only when
		/// assigned in code.
		/// </summary>
		public bool AllowInteraction = false;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
    [SyntaxSpecification(@"
        CredentialDescriptor . Descriptor = $ .
        {
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
    [CommandSelectionPriority(9)]
    public class CredentialCreateStaticCommand : CredentialCommand, ICommandWithCredentialResult
    {
        /// <summary>
        /// Parsed by CredentialDescriptor's own grammar and stored whole.
        /// </summary>
        public CredentialDescriptor Descriptor;

        public object Actor {get;set;}
    }
}

namespace QUASADEX.Commands.Security.Credentials
{
	[SyntaxSpecification(@"
        {
            REALM ExpressionSyntax . Realm = $ .
        |
            USERNAME LabelSyntax . UserName = $ .
        |
            PASSWORD
            (
                PLAIN LabelSyntax . Password = $ .
            |
                PasswordSource . Password = $ .
            )
        |
            PLAIN LabelSyntax . Password = $ .
        |
            SERVICE ServiceSpecifier . Service = $ .
        }
    ")]
	[SerializationSyntax((SyntaxIdentifier)251)]
	public class CredentialDescriptor
	{
		/// <summary>
		/// Serialized members carry tags 1 to 5 in field order. The grammar never writes Kind, so
		/// it stays null when a descriptor comes from parsed text.
		/// </summary>
		[SerializationSyntax(1)]
		public object Kind;

		[SerializationSyntax(2)]
		public object Realm;

		[SerializationSyntax(3)]
		public object UserName;	//	The User name.

		/// <summary>
		/// All three password forms in the grammar write here: PASSWORD PLAIN, PASSWORD followed by
		/// a PasswordSource, and bare PLAIN. The value is therefore either the parsed label value
		/// or a PasswordSource subclass instance.
		/// </summary>
		[SerializationSyntax(4)]
		public object Password;

		[SerializationSyntax(5)]
		public object Service;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
	public class CredentialInvalidateCommand : CredentialCommand
	{
		public object Actor;

		public List<object> Arguments;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
	[SyntaxSpecification(@"
        NamespacePathSpecifier . Source = $ .
        {
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
	public class CredentialLoadCommand : CredentialCommand, ICommandWithResult
	{
		public object Actor;
		public object Manager;
		public object Source;
		public object Destination;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
	public class CredentialResultCollection : RecordSource<CredentialResult>
	{
		public List<CredentialResult> Results;

		/// <summary>
		/// Returns the Results list itself, so the sequence is null until the list is assigned.
		/// </summary>
		public override IEnumerable<object> GetRecords() => Results;
	}

	[HtmlConverter("CredentialToHtmlConverter")]
	public class CredentialResult
	{
		public string Location;
		public string ServiceIdentifier;
		public string UserName;
		public ObjectState Status;
		public object[] Items;
		public string SourceURI;
		public object Implementation;
	}

	[SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Actor = $ .
        |
            FOR IdentitySpecifier . Subject = $ .
        }
    ")]
	public class CredentialSearchCommand : SecurityCommand
	{
		public object Actor;
		public object Catalog;
		public object Subject;
		public object ServiceSpecifier;
	}

	[SyntaxSpecification(@"
        (
            number . Argument = MakeLong($) .
        |
            identifier-with-suffix . Argument = Translate($) .
        |
            FROM ICommandWithCredentialResult . Argument = $ .
        )
    ")]
	public class CredentialSpecifier
	{
		/// <summary>
		/// Holds whatever the matched alternative produced: the MakeLong result for a number, the
		/// translated identifier, or the credential-producing command that follows FROM.
		/// </summary>
		public object Argument;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
	[SyntaxSpecification(@"
        {
            LabelSyntax . WithAction($) .
        |
            FILE NamespacePathSpecifier . Location = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
	public class CredentialStatusCommand : CredentialCommand, ICommandWithResult
	{
		public List<object> Actions;

		/// <summary>
		/// Creates the list on first use, so Actions stays null when the grammar matched no label.
		/// Each label is appended in parse order, and the same instance is returned.
		/// </summary>
		public CredentialStatusCommand WithAction(object argument)
		{
			Actions = Actions ?? new List<object>();
			Actions.Add(argument);
			return this;
		}

		public object Actor;

		public object Location;
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
	[SyntaxSpecification(@"
        (
            AS IdentitySpecifier . Actor = $ .
        |
            NamespacePathSpecifier . Source = $ .
        )
    ")]
	public class PasswordLoadCommand :  ICommandWithCredentialResult
	{
		/// <summary>
		/// The grammar here is a single parenthesised choice, so a parsed command sets either Actor
		/// or Source, not both.
		/// </summary>
		public object Actor {get;set;}

		public object Source {get;set;}
	}
}

namespace QUASADEX.Commands.Security.Credentials
{
	public class ProtectionControlResult
	{
		public string SubjectURI;
		
		public ObjectState State;
	}
}
