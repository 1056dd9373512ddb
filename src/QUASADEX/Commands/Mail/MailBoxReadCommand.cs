/*
 * Describes a command that reads messages from a mail box, taking a folder path, message filters,
 * an output format, a mark-as-seen flag and top and skip counts from repeatable grammar clauses.
 * MESSAGE clauses reach the private AddFilter, and code can chain the public WithFilter, which
 * appends to the same Filters list. The command also carries record-set filtering and pagination
 * parameters for table-view support.
 */
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.Commands.Namespace.Locators;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Database.Parameters;

namespace QUASADEX.Commands.Mail
{
    /*********************************************************************************************/
	[SyntaxSpecification(@"
        {
            MailBoxSpecifier . MailBox = $ .
        |
            FOLDER LabelSyntax . FolderPath = $ .
        |
            ALL . FolderPath = MakeString('*') .
        |
            MESSAGE LabelSyntax . AddFilter($) .
        |
            FORMAT LabelSyntax . Format = $ .
        |
            MARK
            (
                AS SEEN . MarkAsSeen = MakeLong(1) .
            )
        |
            TOP ExpressionSyntax . TakeCount = $ .
        |
            SKIP ExpressionSyntax . SkipCount = $ .
        }
    ")]
    /*****************************************************************************************/
    public class MailBoxReadCommand : MailCommand, ICommandWithTableViewSupport
    {
       /*****************************************************************************************/
        public object MailBox;
		/// <summary>
		/// ALL stores the string '*' here instead of a named folder; FOLDER and ALL both assign
		/// this one field.
		/// </summary>
		public object FolderPath;
        public object Format;
        /// <summary>
        /// Holds a boxed long 1 from MARK AS SEEN rather than a bool, and stays null when the
        /// clause is absent.
        /// </summary>
        public object MarkAsSeen;

        /// <summary>
        /// Initialized at construction so AddFilter can append without a null check; filters keep
        /// the order in which they were added.
        /// </summary>
        public List< object> Filters = new List<object>();

		/*****************************************************************************************/
        public object TakeCount;
        /// <summary>
        /// TOP and SKIP take expression syntax, so these hold whatever the expression parser
        /// produced, not necessarily numbers.
        /// </summary>
        public object SkipCount;

		/*****************************************************************************************/
        public RecordSetFilteringParameters Filtering { get; set; }
			
		/// <summary>
		/// Public, chainable form of AddFilter for building the command in code; it returns the
		/// same instance.
		/// </summary>
		public MailBoxReadCommand WithFilter(object argument)
		{
			AddFilter(argument);

			return this;
		}

		/*****************************************************************************************/
		private void AddFilter(object argument)
		{
			// Nulls and duplicates are appended as given.
			Filters.Add(argument);
		}

		/*****************************************************************************************/
		public RecordSetPaginationParameters Pagination { get; set; }
    }
}
