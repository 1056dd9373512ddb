/*
 * Wraps a namespace content result. Unlike its neighbours, it has no command base.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsolePopulateNamespaceContentCommand
	{
		public QUASADEX.Commands.Namespace.Results.NamespaceContentResult Result;
	}
}
