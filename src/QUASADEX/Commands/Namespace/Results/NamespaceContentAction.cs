namespace QUASADEX.Commands.Namespace.Results
{
	/// <summary>
	/// An action offered on the content of a namespace.
	/// </summary>
	public class NamespaceContentAction
	{
	}
}
