using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;
using QUASADEX.Commands.Namespace.Abstract;

namespace QUASADEX.Commands.Namespace.Parameters
{
	/*********************************************************************************************/
	public class WorkspaceAnchorTemplate : NamespaceAnchorTemplate
	{
	}
}
