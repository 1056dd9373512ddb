/*
 * Describes a workspace action request. Null arguments become a default action intent and an empty
 * selection, so Intent and Selection are never null. IsDefault and IsContextMenu test the intent's
 * runtime type.
 */
namespace QUASADEX.Interfaces
{
  using StereoTypes.Workspace;

  public class WorkspaceActionQuery
  {
    public readonly WorkspaceActionIntent Intent;
    public readonly string[]              Selection;

    public bool IsDefault => Intent is WorkspaceDefaultActionIntent;

    public bool IsContextMenu => Intent is WorkspaceContextMenuActionIntent;

    public WorkspaceActionQuery(
      WorkspaceActionIntent intent = null,
      string[]              selection = null
    )
    {
      Intent    = intent ?? new WorkspaceDefaultActionIntent();
      Selection = selection ?? new string[] {};
    }
  }
}
