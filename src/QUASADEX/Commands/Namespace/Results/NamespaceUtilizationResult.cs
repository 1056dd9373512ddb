/*
 * Summarizes namespace utilization as policy infos, per-stream retention statuses, and five stream
 * counters for retained, active, original, unretained and deleted streams, rendered through the
 * named converter.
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
	public class NamespaceUtilizationResult
	{
		/*****************************************************************************************/
		public NamespacePolicyInfo[] Policies;

		public NamespaceStreamRetentionStatus[] Streams;
		public NamespaceStreamCounter Retained;
		public NamespaceStreamCounter Active;
		public NamespaceStreamCounter Original;
		public NamespaceStreamCounter Unretained;
		public NamespaceStreamCounter Deleted;

		/// <summary>
		/// Carried with the result to say whether the per-stream list is shown.
		/// </summary>
		public bool ShowStreams;
	}
}
