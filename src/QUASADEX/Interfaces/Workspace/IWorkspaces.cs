/*
 * Declares two workspace sources. One yields action command descriptors for an argument and query,
 * and the other yields a workspace item rendering.
 */
using Common;


using ActionCommandDescriptor = QUASADEX.Commands.Workspace.ActionCommandDescriptor;

namespace QUASADEX.Interfaces.Workspace {
  public interface
  IWorkspaceActionSource {
    System.Collections.Generic.IEnumerable<ActionCommandDescriptor> GetActions( object argument, WorkspaceActionQuery query );
  }

  public interface
  IWorkspaceRenderingSource {
    /// <summary>
    /// The visual constraint is optional and defaults to null.
    /// </summary>
    QUASADEX.Commands.Workspace.WorkspaceItemRendering GetWorkspaceRendering( QUASADEX.Commands.Presentation.VisualConstraint vc = null );
  }
}
