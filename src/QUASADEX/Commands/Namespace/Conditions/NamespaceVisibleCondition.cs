using Common;
using QUASADEX;

namespace QUASADEX.Commands.Namespace.Conditions
{
	/*****************************************************************************************/
	/*****************************************************************************************/
	public class NamespaceVisibleCondition : Abstract.NamespaceCondition
	{
	}
}
