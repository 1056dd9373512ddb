/*
 * Declares the workspace and address book commands as argument holders under the WorkspaceCommand
 * base. Most have a grammar string whose actions assign parsed values to public fields. Others
 * carry a bare or empty SyntaxSpecification, or none. Interfaces such as ICommandWithResult are
 * added per command, and nothing in this file executes a command.
 */
using System; using QUASADEX.Attributes;
using System.Collections.Generic;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Database.Parameters;
using Common;

namespace QUASADEX.Commands.Workspace;

[HelpGroup("General")]
public abstract class WorkspaceCommand : ICommandBase { }

[SyntaxSpecification]
public class AddressBookAcquireCommand :
  WorkspaceCommand,
  QUASADEX.Interfaces.ICommandWithNamespaceResult
{
}

/// <summary>
/// Exactly one argument form is required: an identity specifier, or an email, dotted or quoted
/// string turned into a string. After it come any number of NAME and ORIGIN clauses, where a later
/// clause overwrites an earlier one.
/// </summary>
[SyntaxSpecification( $@"
        (
            IdentitySpecifier . Argument = $ .
        |
            email . Argument = MakeString($) .
        |
            dotted-string . Argument = MakeString($) .
        |
            quoted-string . Argument = MakeString($) .
        )
        {{
            NAME LabelSyntax . DisplayName = $ .
        |
            ORIGIN LabelSyntax . Origin = $ .
        }}
    ")]
public class AddressBookAddCommand : WorkspaceCommand
{
  public object Argument;
  public object DisplayName;
  public object Origin;
}

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class AddressBookCollection
{
  /// <summary>
  /// Not initialized, so this is null until a producer assigns it.
  /// </summary>
  public List<object> Items;
}

/// <summary>
/// FORMAT may repeat, and only the last format string is kept.
/// </summary>
[SyntaxSpecification( $@"
        LabelSyntax . Argument = $ .
        {{
            FORMAT general-string . Format = MakeString($) .
        }}
    ")]
public class AddressBookLookupCommand
  : WorkspaceCommand, QUASADEX.Commands.ICommandWithResult
{
  public object Argument;
  public object Format;
}

[SyntaxSpecification]
public class AddressBookListCommand :
  WorkspaceCommand,
  QUASADEX.Interfaces.ICommandWithTableViewSupport
{
  public object Argument;

  /// <summary>
  /// Filtering and Pagination are properties, unlike Argument. The grammar never sets them, so they
  /// stay null unless assigned.
  /// </summary>
  public RecordSetFilteringParameters Filtering
  { get; set; }

  public RecordSetPaginationParameters Pagination
  { get; set; }

}

public class AddressBookRegisterCommand :
  WorkspaceCommand
{
  public object Argument;
}

/// <summary>
/// The sealed subclasses have no members, so an origin is told apart only by its type.
/// </summary>
public abstract class AttributeOrigin
{
}

public sealed class WorkspaceAttributeOrigin : AttributeOrigin
{
}

public sealed class AddressBookAttributeOrigin : AttributeOrigin
{
}

public sealed class OwnerAttributeOrigin : AttributeOrigin
{
}

public sealed class MetaDataAttributeOrigin : AttributeOrigin
{
}

/// <summary>
/// Every clause is optional. NoWait is not reachable from this grammar and stays false unless it is
/// set directly.
/// </summary>
[SyntaxSpecification( $@"
        {{
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            Anchor . Anchor = $ .
        |
            ProtectionSpecifier . Protection = $ .
        }}
    ")]
public class WorkspaceAcquireCommand :
  WorkspaceCommand,
  QUASADEX.Commands.ICommandWithResult
{
  public object Catalog;
		
	public object Actor;

  public object Anchor;
    
  public object Protection;
	
	public bool NoWait;
}

public class WorkspaceAcquireManagerCommand : WorkspaceCommand
{
}

public class WorkspaceContactLookupCommand : WorkspaceCommand
{
  public object Argument;
}

public class WorkspaceItemValidateCommand : WorkspaceCommand
{
  public object Argument;
}

[SyntaxSpecification( $@"
        LabelSyntax . Argument = $ .
    ")]
public class WorkspaceDeleteCommand : WorkspaceCommand
{
  public object Argument;
}

/// <summary>
/// The grammar fills only Identifier. Workspace stays null unless it is assigned elsewhere.
/// </summary>
[SyntaxSpecification( $@"
        LabelSyntax . Identifier = $ .
    ")]
[CommandSelectionPriority(10)]
public class WorkspaceElementReadCommand : WorkspaceCommand, QUASADEX.Commands.ICommandWithResult
{
  public object Identifier;

  public object Workspace;
}

/// <summary>
/// After the required label, options repeat in any order. NAMESPACE, MACRO and a plain label all
/// write Installer, so the last one wins. Here '{{' becomes a quoted '{' token around the command
/// sequence, and Actor is never set by the grammar.
/// </summary>
[SyntaxSpecification( $@"
        LabelSyntax . Identifier = $ .
        {{
            NAMESPACE . Installer = MakeString($) .
        |
            MACRO . Installer = MakeString($) .
        |
            LabelSyntax . Installer = $ .
        |
            ON LabelSyntax . Workspace = $ .
        |
            '{{' CommandSequence . Command = $ . '}}'
        }}
    ")]
public class WorkspaceElementRegisterCommand : WorkspaceCommand
{
  public object Actor;
  public object Identifier;
  public object Workspace;
  public object Installer;
  public object Command;
}

public class WorkspaceElementRemoveCommand : WorkspaceCommand
{
}

public abstract class WorkspaceItemCondition
  : QUASADEX.Interfaces.IConditionSyntax, QUASADEX.Language.Abstract.IExpressionFactor
{
}

[SyntaxSpecification]
public class WorkspaceManagerGetCommand : WorkspaceCommand
{
}

[SyntaxSpecification( $@"
        {{
            identifier-with-suffix . Argument = Translate($) .
        |
            general-string . Argument = MakeString($) .
        |
            FOR 
            (
                LabelSyntax . Intent = $ .
            )
        }}
    ")]
public class WorkspaceQueryActionsCommand : WorkspaceCommand
{
  public object Argument;
  /// <summary>
  /// Neither Selection nor any other field here is touched by the grammar except Argument and
  /// Intent.
  /// </summary>
  public List<string> Selection;
  public object Intent;
}

/// <summary>
/// Argument can come from an identifier, a string or a lone '.'. Each FOR option replaces
/// VisualConstraints, so "FOR ROW FOR PATH" ends with a LogicalPathVisualConstraint.
/// CatalogSelector is not filled by the grammar.
/// </summary>
[SyntaxSpecification( $@"
        {{
            identifier-with-suffix . Argument = Translate($) .
        |
            general-string . Argument = MakeString($) .
        |
            '.' . Argument = MakeString($) .
        |
            FOR 
            (
                ROW . SetForRow() .
            |
                PATH . SetForLogicalPath() .
            |
                BROWSER . SetForBrowser() .
            )
        }}
    ")]
public class WorkspaceQueryRenderingCommand : WorkspaceCommand
{
  public object Argument;
  public object VisualConstraints;
  public object CatalogSelector;

  protected void SetForRow() { VisualConstraints = new Presentation.RowVisualConstraint(); }

  protected void SetForLogicalPath() { VisualConstraints = new Presentation.LogicalPathVisualConstraint(); }

  protected void SetForBrowser() { VisualConstraints = new Presentation.BrowserVisualConstraint(); }
}

/// <summary>
/// The empty grammar string gives the grammar no actions, so Path is filled only through WithPath.
/// </summary>
[SyntaxSpecification("")]
public class WorkspaceQueryTreeCommand
  : WorkspaceCommand, QUASADEX.Commands.ICommandWithResult
{
  public List<string> Path = new();
  public WorkspaceQueryTreeCommand WithPath(IEnumerable<string> arguments)
  {
    // Unlike WorkspaceURICollection.WithURIs, a null sequence makes the foreach throw
    // NullReferenceException.
    foreach (var argument in arguments)
    {
      Path.Add(argument);
    }

    return this;
  }

    
}
