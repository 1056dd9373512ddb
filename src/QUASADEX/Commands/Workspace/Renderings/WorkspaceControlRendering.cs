using System;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Workspace.Renderings;

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceControlRendering : WorkspaceRendering
{
  /// The type of control to render.

  public string Type;
  
  /// Control-specific data.

  public string Data;
}
