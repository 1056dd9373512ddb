/*
 * Extends workspace rendering with a logical root, a path within it, a kind, and flags for
 * read-only, publish and existence, rendered through the named converter.
 */
using Common;

using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Workspace;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
    [HtmlConverter("NamespaceResultToHtmlConverter")]
	public class NamespaceLogicalPathRendering : WorkspaceRendering
	{
		public string LogicalRoot;
		public string Path;
		public object Kind;

		public bool IsReadOnly;
		public bool CanPublish;
		public bool Exists;
	}
}
