using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Namespace.Abstract
{
	/*********************************************************************************************/
	public abstract class NamespaceAnchorTemplate
	{}
}
