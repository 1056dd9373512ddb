/*
 * Describes a command that opens a mail box, with a grammar that fills the owner, catalog, box
 * name and default flag.
 */
using Common;

using QUASADEX;
using QUASADEX.Commands.Namespace.Locators;

namespace QUASADEX.Commands.Mail
{
	/// <summary>
	/// The braced alternatives repeat, so clauses may appear in any order; the email form turns the
	/// raw text into a string and stores it in Owner, the same field AS fills.
	/// </summary>
	[SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Owner = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            NAME LabelSyntax . MailBox = $ .
        |
            email . Owner = MakeString($) .
        |
            SET DEFAULT . MakeDefault = 1 .
        }
    ")]
	/*****************************************************************************************/
	public class MailBoxOpenCommand : MailCommand, Interfaces.ICommandWithMailBoxResult
	{
		public object Operator;
		public object Owner;
		public object MailBox;

		/// <summary>
		/// SET DEFAULT sets this to true through the value 1.
		/// </summary>
		public bool MakeDefault;

		public object Catalog;
	}
}
