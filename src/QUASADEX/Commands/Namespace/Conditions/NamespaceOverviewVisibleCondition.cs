namespace QUASADEX.Commands.Namespace.Conditions
{
	/*****************************************************************************************/
	/*****************************************************************************************/
	public class NamespaceOverviewVisibleCondition : Abstract.NamespaceCondition
	{
	}
}
