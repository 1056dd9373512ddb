/*
 * Describes a namespace locator addressed by a required label URI, optionally with a database
 * specifier, stored as Catalog, and an identity to act as.
 */
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;
using System.Security.AccessControl;
using Common;

namespace QUASADEX.Commands.Namespace.Locators
{
	/// <summary>
	/// The URI comes first and is mandatory; ON and AS may follow in any order.
	/// </summary>
	[SyntaxSpecification(@"
        LabelSyntax . URI = $ .
        {
            ON DatabaseSpecifier . Catalog = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
	/*****************************************************************************************/
	public class NamespaceDorleriaLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		public object Catalog;
		public object Actor;
		public object URI;
	}
}
