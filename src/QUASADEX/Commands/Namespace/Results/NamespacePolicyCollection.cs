/*
 * Wraps a list of namespace policy infos, starting empty, for rendering through the named HTML
 * converter.
 */
using System.Collections.Generic;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
    [HtmlConverter("NamespaceResultToHtmlConverter")]
	public class NamespacePolicyCollection
	{
		public List< NamespacePolicyInfo> Policies = new List<NamespacePolicyInfo>();
	}
}
