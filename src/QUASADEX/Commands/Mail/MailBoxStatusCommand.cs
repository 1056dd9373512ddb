/*
 * Describes a command that applies status actions to messages of a mail box. ACTION lists and bare
 * strings both feed AddAction, with a bare string first wrapped by MakeString, and MESSAGE clauses
 * feed AddMessage. Both lists are created on first use, so they stay null when no such clause
 * appears.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.Commands.Namespace.Locators;

namespace QUASADEX.Commands.Mail
{
   /*********************************************************************************************/
	[SyntaxSpecification(@"

        Action = LabelSyntax . AddAction($) . ;

        {
            MailBoxSpecifier . MailBox = $ .
        |
            MESSAGE LabelSyntax . AddMessage($) .
        |
            ACTION Action { ',' Action }
        |
            general-string . AddAction(MakeString($)) .
        }
    ")]
    /*****************************************************************************************/
    public class MailBoxStatusCommand : MailCommand
    {
       /*****************************************************************************************/
        public object MailBox;
        /// <summary>
        /// Null until the first AddMessage call.
        /// </summary>
        public List< object> Messages;

        public List< object> Actions;


		/*****************************************************************************************/
		public MailBoxStatusCommand AddMessage(object argument)
		{
			// Creates the list only on the first call; later calls reuse it.
			Messages = Messages ?? new List<object>();

			Messages.Add(argument);

			return this;
		}

		/*****************************************************************************************/
		public MailBoxStatusCommand AddAction(object argument)
		{
			// Actions may mix label values from ACTION lists with strings from bare string
			// clauses.
			Actions = Actions ?? new List<object>();

			Actions.Add(argument);

			return this;
		}
    }
}
