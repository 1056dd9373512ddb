/*
 * Describes a namespace locator given only by a local path, parsed from a general string or a
 * translated identifier. Its serialization attributes tag the class with a syntax identifier and
 * Path as member 1.
 */
using QUASADEX.Attributes;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

using Common;

namespace QUASADEX.Commands.Namespace.Locators
{
	/// <summary>
	/// The string form goes through MakeString and the identifier form through Translate, so Path's
	/// runtime type depends on which form was parsed.
	/// </summary>
	[SyntaxSpecification(@"
        (
            general-string . Path = MakeString($) .
        |
            identifier-with-suffix . Path = Translate($) .
        )
    ")]
	[SerializationSyntax(QUASADEX.Attributes.SyntaxIdentifier.NamespaceLocalLocator)]
	/*****************************************************************************************/
	public class NamespaceLocalLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		[SerializationSyntax(1)]
		public object Path;
	}
}
