/*
 * Reports a namespace write as the URI written and the resulting change set, rendered through the
 * named HTML converter.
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
	public class NamespaceWriteResult
	{
		public string URI;
		public object ChangeSet;
	}
}
