using QUASADEX;
using QUASADEX.Language.Abstract;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Abstract
{
	/*****************************************************************************************/
	public abstract class NamespaceCondition : IConditionSyntax, IExpressionFactor
	{}
}
