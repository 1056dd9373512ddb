/*
 * Defines the render models for workspace items: path elements for a header, property renderings
 * for times, size and author, and WorkspaceItemRendering with its child items and actions.
 * WorkspaceStatusCommand is parsed from optional, repeatable AS, ON and label clauses. The With
 * methods append to a list and return the same instance for chaining.
 */
using System; using System.Collections.Generic; using QUASADEX.Attributes; using Common;

using QUASADEX.Commands.Network;


using QUASADEX.Commands.Database;
using QUASADEX.Commands.Presentation;

namespace QUASADEX.Commands.Workspace;

public abstract class WorkspaceRendering
{
}

public class ActionMenuSeparator
{
}

public class NamespaceItemPathElement
{
  public string URI;

  public object Name;

  public string RelativePath;

  public string Class;

  public string Icon;
}

public class NamespaceItemTopHeader
{
  public List<NamespaceItemPathElement> Path = new();
}

public abstract class WorkspaceItemPropertyRendering
{
  public string Key;
}

/// <summary>
/// Change and create time renderings share this Time field and differ only by type.
/// </summary>
public abstract class FileTimePropertyRendering : WorkspaceItemPropertyRendering
{
  public DateTime Time;
}

public class FileSizePropertyRendering : WorkspaceItemPropertyRendering
{
  public long ContentLength;
}

public class ChangeTimePropertyRendering : FileTimePropertyRendering
{
}

public class CreateTimePropertyRendering : FileTimePropertyRendering
{
}

public class AuthorPropertyRendering : WorkspaceItemPropertyRendering
{
  public string Name;
}

/// <summary>
/// Represents a renderable item that also holds a collection of
/// child items and/or actions on itself.
/// </summary>


[HtmlDecorator("WorkspaceDecorationManager")]
[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceItemRendering : WorkspaceRendering
{
  /// <summary>
  /// This public field can be set to null from outside, and WithChild allows for that.
  /// </summary>
  public List<object> ChildItems = new();

  public VisualConstraint VisualConstraints;

  public string URI;

  public string Class;

  public string Title;

  public object Header;

  public object Navigation;

  public object Content;
  
  public object UserData;

  public object StereoType;

  public string Icon;

  public bool IsSelected;

  public bool AcceptFiles;

  public List<ActionCommandDescriptor> Actions = new();

  public object[] Attributes;

  public object ItemKind;

  public long Sequence;

  public List<object> AdditionalElements = new();

  public WorkspaceItemRendering WithAction(ActionCommandDescriptor action)
  {
    // Actions must be non-null here; it starts out as an empty list.
    Actions.Add(action);

    return this;
  }

  public WorkspaceItemRendering WithChild(object argument)
  {
    // Replaces a null ChildItems with an empty list before adding, so the add does not throw.
    ChildItems = ChildItems ?? new();
    
    ChildItems.Add(argument);

    return this;
  }
}

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceRenderingCollection : WorkspaceRendering
{
  public List<object> Renderings = new();
}



/// <summary>
/// Clauses may appear zero or more times in any order. A second AS or ON overwrites the first,
/// while every label is appended through WithAction.
/// </summary>
[SyntaxSpecification( $@"
        {{
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            LabelSyntax . WithAction($) .
        }}
    ")]
public class WorkspaceStatusCommand
  : WorkspaceCommand, QUASADEX.Commands.ICommandWithResult
{
  public object Catalog;

  public object Actor;

  public object Anchor;
  /// <summary>
  /// Starts as null and is created on the first WithAction, so it stays null when no label is
  /// parsed.
  /// </summary>
  public List<object> Actions;
  public WorkspaceStatusCommand WithAction(object argument)
  {
    Actions = Actions ?? new();
    Actions.Add(argument);
    return this;
  }
}


public class WorkspaceURICollection
{
  public List<string> URIs = new();
  
  public WorkspaceURICollection WithURIs(IEnumerable<string> arguments)
  {
    // A null sequence is ignored. Duplicates are kept in input order.
    if (arguments is not null)
    {
      foreach(var argument in arguments)
      {
        URIs.Add(argument);
      }
    }

    return this;
  }
  
}
