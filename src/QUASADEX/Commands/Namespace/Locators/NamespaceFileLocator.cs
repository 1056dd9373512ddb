/*
 * Describes a namespace locator for a file path, given as a namespace path specifier, with an
 * optional identity to act as.
 */
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

using Common;

namespace QUASADEX.Commands.Namespace.Locators
{
	/// <summary>
	/// The path is required and comes first; AS may follow.
	/// </summary>
	[SyntaxSpecification(@"
        NamespacePathSpecifier . Path = $ .
        {
            AS IdentitySpecifier . Identity = $ .
        }
    ")]
	/*****************************************************************************************/
	public class NamespaceFileLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		public object Path;

		/*****************************************************************************************/
		public object Identity;
	}
}
