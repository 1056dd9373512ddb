using QUASADEX;
using QUASADEX.Commands.Database;

namespace QUASADEX.Commands.Namespace.Abstract
{
	/*****************************************************************************************/
	public abstract class NamespaceFilter {}
}
