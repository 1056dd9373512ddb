/*
 * Wraps a list of snapshot infos, starting empty, for rendering through the named HTML converter.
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
	public class NamespaceSnapshotCollection
	{
		public List< NamespaceSnapshotInfo> Snapshots = new List<NamespaceSnapshotInfo>();
	}
}
