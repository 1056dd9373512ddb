/*
 * Describes a command that loads a mail message from a namespace path, publication, identifier or
 * URL, optionally for an intent and with actions. The grammar requires exactly one source first,
 * then allows repeated FOR and WITH clauses. WITH reaches the private AddAction, while code can
 * chain WithAction and WithSource.
 */
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

using QUASADEX.Commands.Namespace.Locators;
using QUASADEX.Commands.Mail.Specifiers;

using Common;

namespace QUASADEX.Commands.Mail
{
	/// <summary>
	/// Only the identifier form goes through Translate before becoming Source; the other three
	/// forms store the parsed value directly.
	/// </summary>
	[SyntaxSpecification(@"
        (
            NamespacePathSpecifier . Source = $ .
        |
            PublicationSpecifier . Source = $ .
        |
            identifier-with-suffix . Source = Translate($) .
        |
            URL LabelSyntax . Source = $ .
        )
        {
            FOR MailIntent . Intent = $ .
        |
            WITH LabelSyntax . AddAction($) . 
        }
    ")]
	/*****************************************************************************************/
	public class MailMessageLoadCommand : MailCommand, ICommandWithResult
	{
		/*****************************************************************************************/
        public object MailBox;
        public string MessageKey;

        public object Source;
        public object Intent;
        public object Origin;
        public List< object> Actions;


		/*****************************************************************************************/
		public MailMessageLoadCommand WithAction(object argument)
		{
			// Unlike AddAction, a null argument is ignored, and no list is created for it.
			if (argument != null)
			{
				Actions = Actions ?? new List<object>();
				Actions.Add(argument);
			}

			return this;
		}

		/*****************************************************************************************/
		public MailMessageLoadCommand WithSource(object argument)
		{
			// Overwrites any earlier source rather than collecting several.
			Source = argument;

			return this;
		}
		
		/*****************************************************************************************/
		private void AddAction(object argument)
		{
			// The grammar path appends even a null argument, creating the list if needed.
			Actions = Actions ?? new List<object>();
			Actions.Add(argument);
		}
	}
}
