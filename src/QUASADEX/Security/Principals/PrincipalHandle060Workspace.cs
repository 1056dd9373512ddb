/*
 * Presents the principal as a workspace item. Its URI is built from the qualified name and its
 * header from BuildDisplayName, which, unlike DisplayName, does not wait on queries or events.
 */
using System.Collections.Generic;

namespace QUASADEX.Security.Principals
{
  using QUASADEX.Commands;
  using QUASADEX.Commands.Identity;
  using QUASADEX.Commands.Catalog;
  using QUASADEX.Commands.Security;
  using QUASADEX.Commands.Storage;
  using QUASADEX.Commands.Workspace;
  using QUASADEX.Interfaces;
  using QUASADEX.Converter;
  using Extensions;
  using Diagnostics;
  using Security;

  public abstract class PrincipalHandle060Workspace
    : PrincipalHandle050Conditions, IWorkspaceItem, IObjectWithURI, IWorkspaceItemActions
  {
    public override string URI => "quasadex:user:" + this.QualifiedName;
    public object Header => BuildDisplayName();

    public PrincipalHandle060Workspace(IExecutionTarget target)
      : base(target)
    {
    }

    /// <summary>
    /// Only a default query yields an action: one page-enabled command that shows the JSON of a
    /// workspace query on this URI. Other queries yield nothing.
    /// </summary>
    public IEnumerable<ActionCommandDescriptor> GetActions(WorkspaceActionQuery query)
    {
      if (query.IsDefault)
      {
        var action = ActionCommandFactory.CreateShowCommandResultJson("workspace query " + URI);
        action.Presentation = ActionCommandPresentation.EnablePage;
        yield return action;
      }
    }
  }
}
