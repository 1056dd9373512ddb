/*
 * Workspace actions form a tree. Collections hold child descriptors of any kind, including nested
 * collections, and every node has a Priority. Menu variants add a menu path, or one command with
 * intents and a condition string.
 */
using System; using System.Collections.Generic; using QUASADEX.Attributes; using System.Linq;

namespace QUASADEX.Commands.Workspace.Actions;

public abstract class WorkspaceActionDescriptor
{
  /// <summary>
  /// Defaults to 0 when unset.
  /// </summary>
  public double Priority;
}

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceActionCollection : WorkspaceActionDescriptor
{
  public object Header
  { get; set; }

  public string ContextURI
  { get; set; }

  public object Intent
  { get; set; }

  public List<WorkspaceActionDescriptor> Elements = new();
}

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceMenuActionCollection : WorkspaceActionCollection
{
  public string[] MenuPath;
}



[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceMenuActionDescriptor : WorkspaceActionDescriptor
{
  public ActionCommandDescriptor Command;

  public object[] Intents;

  public string Condition;
}
