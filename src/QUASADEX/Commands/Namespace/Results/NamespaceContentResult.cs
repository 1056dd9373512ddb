/*
 * Carries one piece of namespace content with its title, name, type, actions and view kind, and
 * names the HTML converter used to render it.
 */
using Common;

using QUASADEX;
using QUASADEX.Commands.Presentation;
using QUASADEX.Attributes.HTML;
using QUASADEX.Attributes;
using QUASADEX.Commands.Workspace;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	[HtmlConverter("NamespaceResultToHtmlConverter")]
	public class NamespaceContentResult
	{
		public object Title;
		public string Name;
		public string ContentType;
        public object Content;
		public NamespaceContentAction[] Actions;
		public ViewKind Kind;
	}
}
