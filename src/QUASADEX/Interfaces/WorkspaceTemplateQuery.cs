/*
 * Carrier pairing a dynamic argument with an action intent and a query.
 */
using QUASADEX.StereoTypes.Workspace;

namespace QUASADEX.Interfaces
{
  public class WorkspaceTemplateQuery
  {
    public dynamic                Argument;
    public WorkspaceActionIntent Intent;
    public WorkspaceActionQuery  Query;
  }
}
