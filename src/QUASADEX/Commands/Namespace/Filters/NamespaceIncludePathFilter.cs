/*
 * Declares a path filter with the same comma-separated label grammar, feeding the inherited
 * Elements list.
 */
using QUASADEX;

using Common;

namespace QUASADEX.Commands.Namespace.Filters
{
	[SyntaxSpecification(@"
        Item = LabelSyntax . AddElement($) . ;

        Item { ',' Item }
    ")]
	/*****************************************************************************************/
	public class NamespaceIncludePathFilter : NamespacePathFilter
	{
	}
}
