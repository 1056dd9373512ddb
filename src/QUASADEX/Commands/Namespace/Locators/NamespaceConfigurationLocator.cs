/*
 * Declares a namespace locator identified only by a configuration key, taken as a general string
 * by its grammar.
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
        general-string . Key = $ .
    ")]
	/*****************************************************************************************/
    public class NamespaceConfigurationLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		public string Key;
	}
}
