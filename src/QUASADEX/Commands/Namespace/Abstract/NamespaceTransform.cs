using QUASADEX;
using QUASADEX.Commands;

namespace QUASADEX.Commands.Namespace.Abstract
{
	/*****************************************************************************************/
    public abstract class NamespaceTransform
	{}
}
