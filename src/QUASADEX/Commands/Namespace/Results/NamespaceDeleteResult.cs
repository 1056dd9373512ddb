/*
 * Reports the URIs removed by a namespace delete; the list starts empty, so a result with nothing
 * removed holds an empty list, not null.
 */
using System.Collections.Generic;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
    [HtmlConverter("NamespaceResultToHtmlConverter")]
    public class NamespaceDeleteResult
    {
        public List< string> DeletedURIs = new List<string>();
	}
}
