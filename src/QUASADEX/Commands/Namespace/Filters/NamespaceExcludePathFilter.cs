/*
 * Declares a path filter whose grammar reads one or more comma-separated labels into the inherited
 * Elements list through AddElement.
 */
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;
using QUASADEX.Commands.Namespace.Abstract;

using Common;

namespace QUASADEX.Commands.Namespace.Filters
{
	[SyntaxSpecification(@"
        Item = LabelSyntax . AddElement($) . ;

        Item { ',' Item }
    ")]
	/*****************************************************************************************/
	public class NamespaceExcludePathFilter : NamespacePathFilter
	{
	}
}
