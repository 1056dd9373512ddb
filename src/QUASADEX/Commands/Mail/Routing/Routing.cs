/*
 * Holds what the router control command collects: two wrappers that mark a value as the interactor
 * or the log location, and a routing rule parsed from a filter, options and a destination.
 */
using System;
using System.Linq;

using QUASADEX;
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Mail.Routing
{
	public class MailInteractorSetting
	{
		public object Interactor;
	}
	
	public class MailLogDirectorySetting
	{
		public object Location;
	}

	/// <summary>
	/// A mail routing rule
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        LabelSyntax . Filter = $ .
        {
            EXCLUSIVE . Exclusive = 1 .
        |
            PRIORITY LabelSyntax . Priority = $ .
        |
            CONDITION 
            (
                SERVICE ServiceSpecifier . AddCondition($) .
            )
        |
            AS MailRecipientSpecifier . Sender = $ .
        }
        TO
        (
            NamespacePathSpecifier . Destination = $ .
        |
            NetworkEndPointDescriptor . Destination = $ .
        |
            CatalogSpecifier . Destination = $ .
        )
    ")]
	public class MailRoutingRule
	{
		public object Filter;
		public object Destination;
		public Boolean Exclusive;
		public Object[] Conditions;
		public MailRecipientSpecifier Sender;
		public Object Priority;

		/// <summary>
		/// Builds a new array on each call by appending to the old one, or to an empty one, so
		/// Conditions stays null until the first CONDITION clause. Two clauses give a two-element
		/// array in clause order.
		/// </summary>
		void AddCondition( Object argument ) => this.Conditions = (this.Conditions ?? new Object[0]).Concat( new Object[] { argument } ).ToArray();
	}
}
