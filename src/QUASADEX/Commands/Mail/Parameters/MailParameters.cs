/*
 * Declares parameter objects parsed for mail commands: repository locators and search filters as
 * type markers, a participant address pair, a mail box reference, and router parameters for DKIM
 * signing and SMTP exchangers. Grammar clauses assign public fields or call a private add method.
 * The two router parameters share the MailRouterParameter base, so the router control command's
 * SET clause accepts either one.
 */
using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Mail;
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
using System.Net.Mail;

namespace QUASADEX.Commands.Mail.Parameters
{
	/// <summary>
	/// This is an empty base type, so derived locators carry meaning only through their type.
	/// </summary>
	public abstract class MailRepositoryLocator
	{
	}
	
	/// <summary>
	/// A dynamic mail repository
	/// </summary>
	public sealed class DynamicMailRepositoryLocator : MailRepositoryLocator
	{
	}

	/// <summary>
	/// Message search filter superclass
	/// </summary>
	public abstract class MailSearchFilter
	{
	}

	/// <summary>
	/// A superclass of mail message search filters that operate on bounded message identifiers
	/// </summary>
	public class MailMessageURISearchFilter : MailSearchFilter
	{
		public Object Argument;
	}

	/// <summary>
	/// Specifies a composite mail recipient
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        LabelSyntax . Address = $ .
        [
            DISPLAY LabelSyntax . DisplayName = $ .
        ]
    ")]
	public class MailParticipantParameters
	{
		public Object Address;
		public Object DisplayName;
	}

	[SyntaxSpecificationAttribute(@"
        (
            identifier-with-suffix . Argument = Translate($) .
        |
            number . Argument = MakeLong($) .
        |
            email . Argument = MakeString($) .
        |
            url-string . Argument = MakeString($) .
        |
            FROM ICommandWithMailBoxResult . Argument = $ .
        )
    ")]
	public class MailBoxSpecifier : Specifier
	{
		/// <summary>
		/// Argument may be a translated identifier, the value from MakeLong, a string from
		/// MakeString, or a command result, so readers must branch on its runtime type.
		/// </summary>
		public Object Argument;
	}

	[SyntaxSpecificationAttribute(@"
        {
            identifier-with-suffix . Argument = Translate($) .
        |
            FROM ICommandWithResult . Argument = $ .
        |
            DOMAIN LabelSyntax . Domain = $ .
        |
            SELECTOR LabelSyntax . Selector = $ .
        }
    ")]
	public class MailRouterDkimSignerParameter : MailRouterParameter
	{
		/// <summary>
		/// The identifier clause and the FROM clause both write Argument, so a later one replaces
		/// an earlier one. Domain and Selector are each set by their own clause.
		/// </summary>
		public Object Argument;
		public Object Domain;
		public Object Selector;
	}

    public abstract class MailRouterParameter
    {
    }
    
	[SyntaxSpecificationAttribute(@"
        Host = LabelSyntax . AddName($) . ;

        LabelSyntax . Domain = $ .
        {
            VIA Host { ',' Host }
        }
    ")]
	public class MailRouterSmtpExchangerParameter : MailRouterParameter
	{
		public Object Domain;
		/// <summary>
		/// Names stays null until the first VIA host, because AddName creates the list on demand. A
		/// parameter with no VIA clause therefore has null Names, not an empty list.
		/// </summary>
		public List<Object> Names;

		void AddName( Object name )
		{
			this.Names = this.Names ?? new List<object>();
			this.Names.Add(name);
		}
	}

    /// <summary>
    /// Query parameters for resolving recipient contact information
    /// </summary>
    public class PostalAddressCatalogInquiry
    {
        public String Country;
    }
}
