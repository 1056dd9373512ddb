/*
 * Three flags telling whether a workspace is available, is loading, or can be acquired.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleWorkspaceStatusResult
	{
		public bool CanWorkspaceBeAcquired;

		public bool IsWorkspaceAvailable;

		public bool IsWorkspaceLoading;
	}
}
