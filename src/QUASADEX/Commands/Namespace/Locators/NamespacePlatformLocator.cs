/*
 * Declares a namespace locator whose only content is a platform directory specifier, parsed into
 * Argument; this class does no resolution.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;

using Common;

namespace QUASADEX.Commands.Namespace.Locators
{
	[SyntaxSpecification(@"
        PlatformDirectorySpecifier . Argument = $ .
    ")]
	/*****************************************************************************************/
    public class NamespacePlatformLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		public object Argument;
	}	
}
