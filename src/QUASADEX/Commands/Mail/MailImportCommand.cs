/*
 * Describes a command that imports mail from one or more sources into a destination. Each FROM
 * clause appends a service locator or namespace path through WithSource, while TO, AS, TOP and
 * SKIP each assign a single field.
 */
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Commands.Namespace.Locators;

namespace QUASADEX.Commands.Mail
{
	/// <summary>
	/// Destination may be a namespace path, an identity or a mail box specifier, so code reading it
	/// has to check its runtime type.
	/// </summary>
	[SyntaxSpecification(@"
        {
            FROM
            (
                ServiceLocator . WithSource($) .
            |
                NamespacePathSpecifier . WithSource($) .
            )
        |
            TO 
            (
                NamespacePathSpecifier . Destination = $ .
            |
                IdentitySpecifier . Destination = $ .
            |
                MailBoxSpecifier . Destination = $ .
            )
        |
            AS IdentitySpecifier . Actor = $ .
        |
            TOP LabelSyntax . Top = $ .
        |
            SKIP LabelSyntax . Skip = $ .
        }
    ")]
	/*****************************************************************************************/
	public class MailImportCommand : MailCommand, ICommandWithResult
	{
		/*****************************************************************************************/
        public object Actor;
        public object Destination;
        /// <summary>
        /// TOP and SKIP are parsed as labels, not expressions, so these hold label values rather
        /// than numbers.
        /// </summary>
        public object Skip;
        public object Top;

		/*****************************************************************************************/
		public List< object> Sources = new List<object>();

		/*****************************************************************************************/
		public MailImportCommand WithSource(object source)
		{
			// Sources is public and could have been set to null, so the list is recreated before
			// adding.
			Sources = Sources ?? new List<object>();

			Sources.Add(source);

			return this;
		}
	}
}
