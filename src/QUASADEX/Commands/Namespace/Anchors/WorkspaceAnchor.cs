/*
 * Describes a personalized anchor for a workspace, where an identifier is translated into the
 * inherited Identity and NAME sets the workspace name, both clauses optional and repeatable.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;

using Common;

namespace QUASADEX.Commands.Namespace.Anchors
{
	[SyntaxSpecification(@"
        {
            identifier-with-suffix . Identity = Translate($) .
        |
            NAME general-string . WorkspaceName = $ .
        }
    ")]
	/*****************************************************************************************/
    public class WorkspaceAnchor : AnchorPersonalized
	{
		/*****************************************************************************************/
		public string WorkspaceName;
	}	
}
