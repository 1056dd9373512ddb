using QUASADEX.Commands.Workspace;
using QUASADEX.Interfaces;

namespace QUASADEX.Extensions
{
  /// <summary>
  /// Gets the workspace manager with a single command.
  /// </summary>
  public static class IExecutionTargetWorkspaceExtensions
  {
    /// <summary>Gets a workspace manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns a workspace manager instance.</returns>
    public static IWorkspaceManager GetWorkspaceManager( this IExecutionTarget et )
    {
      return et.ExecuteExtract<IWorkspaceManager>( new WorkspaceManagerGetCommand() );
    }
  }
}
