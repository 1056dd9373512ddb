/*
 * Holds the navigation steps of a path as an array, rendered through the namespace result
 * converter.
 */
using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	[HtmlConverter("NamespaceResultToHtmlConverter")]
	public class NavigatorResultPath
	{
		public NavigatorResultItem[] Elements;
	}
}
