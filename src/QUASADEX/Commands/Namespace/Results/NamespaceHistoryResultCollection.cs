/*
 * Groups history entries under one URI; Entries starts empty, and the named HTML converter is
 * attached for rendering.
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
	public class NamespaceHistoryResultCollection
	{
		public string URI;
		public List< NamespaceHistoryResult> Entries = new List<NamespaceHistoryResult>();
	}
}
