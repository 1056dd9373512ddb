/*
 * Result types returned by address book and workspace commands, tagged with the names of the HTML
 * converters and decorators that render them. The collection types derive from RecordSource and
 * hand out their list or array through GetRecords, returning the field itself with no copy and no
 * null check. AddressBookResult is the per-row record. AddressBookResultCollection lists it and
 * AddressBookAddResult wraps one. AddressBookNameCollection exposes the same name records that
 * AddressBookResult keeps in Names.
 */
using System.Collections.Generic; 
using QUASADEX.Attributes; 
using QUASADEX.Attributes.HTML; 
using QUASADEX.Commands.Presentation;

namespace QUASADEX.Commands.Workspace.Results;

[HtmlConverter("AddressBookToHtmlConverter")]
public class AddressBookAddResult
{
  /// <summary>
  /// Wraps one AddressBookResult, the same record type that AddressBookResultCollection lists in
  /// Items.
  /// </summary>
  public AddressBookResult Entry;
}

[HtmlConverter("AddressBookToHtmlConverter")]
public class AddressBookEntryHeader
{
  public string Classes;

  public string Text;
}

[HtmlConverter("AddressBookToHtmlConverter")]
public class AddressBookNameCollection : RecordSource<AddressBookNameResult>
{
  public AddressBookNameResult[] Names;
  /// <summary>
  /// Returns the array itself, so a null Names yields null rather than an empty sequence.
  /// </summary>
  public override System.Collections.Generic.IEnumerable<object> GetRecords() => Names;
}

[HtmlConverter("AddressBookToHtmlConverter")]
public class AddressBookNameResult
{
  public string Name;
  public AttributeOrigin Origin;
}

[HtmlDataRowClassName("AddressBookTableRow")]
[HtmlHeaderRowClassName("AddressBookTableHeader")]
public class AddressBookResult
{
  /// <summary>
  /// The action link and the data-item-uri attribute both draw on URI, so the header link needs URI
  /// to be set.
  /// </summary>
  [HtmlActionLink("cfslhtml:", " workspace query rendering #URI")]
  [HtmlCellClass("SelectionCheckBoxBefore AddressBookEntryHeader")]
  [HtmlAttributePropertyCell("data-item-uri", "URI")]
  public object Header;

  [HtmlHiddenCell]
  public string DisplayName;

  [HtmlHiddenCell]
  public string QualifiedName;

  [HtmlCellClass("BinaryIdentifier")]
  public BinaryIdentifier KeyID;

  [HtmlHiddenCell]
  public object Implementation;

  [HtmlHiddenCell]
  public string URI;

  [HtmlHiddenCell]
  public bool IsPersisted;

  /// <summary>
  /// Along with Header and KeyID, State is one of only three fields here not marked HtmlHiddenCell.
  /// </summary>
  public QUASADEX.ObjectState State;

  /// <summary>
  /// Holds the same AddressBookNameResult records that AddressBookNameCollection exposes as its
  /// records.
  /// </summary>
  [HtmlHiddenCell]
  public AddressBookNameResult[] Names;

  [HtmlHiddenCell]
  public string AssignedName;

  [HtmlHiddenCell]
  public string IconResource;

  [HtmlHiddenCell]
  public string Domain;
}

[HtmlDecorator("AddressBookDecorationManager")]
[HtmlConverter("AddressBookToHtmlConverter")]
public class AddressBookResultCollection : RecordSource<AddressBookResult>
{
  /// <summary>
  /// Both lists start empty, so GetRecords yields an empty sequence rather than null unless Items
  /// is set to null.
  /// </summary>
  public List<AddressBookResult> Items = new();
  public List<ActionCommandDescriptor> Actions = new();
  
  /// <summary>
  /// Only Items become records; Actions is left for the decorator and converter.
  /// </summary>
  public override System.Collections.Generic.IEnumerable<object> GetRecords() => Items;
}

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class HtmlItemRendering : WorkspaceRendering
{
  public string Content;
}

public class WorkspaceDeleteResult
{
  public string  ObjectURI;
}

public class WorkspaceElementCollection : RecordSource<WorkspaceElementStatus>
{
    /// <summary>
    /// Not initialised, so GetRecords returns null until Elements is assigned.
    /// </summary>
    public List<WorkspaceElementStatus> Elements;

    public override System.Collections.Generic.IEnumerable<object> GetRecords() => Elements;
}

public class WorkspaceElementStatus
{
  public string Identifier;

  public QUASADEX.ObjectState State;

  public object Implementation;

  public string URI;
}

public class WorkspaceNodeCollection : RecordSource<WorkspaceNodeResult>
{
  public List<WorkspaceNodeResult> Nodes = new();

  /// <summary>
  /// Nodes starts empty, so unlike WorkspaceElementCollection this yields an empty sequence until
  /// Nodes is replaced.
  /// </summary>
  public override System.Collections.Generic.IEnumerable<object> GetRecords() => Nodes;
}

public class WorkspaceNodeResult
{
  /// <summary>
  /// Path has no initialiser, so it stays null until it is assigned.
  /// </summary>
  public List<string> Path;
  public object Header;
  public ActionCommandDescriptor PrimaryAction;
  public bool IsExpandable;
}

[HtmlConverter("WorkspaceRenderingToHtmlConverter")]
public class WorkspaceStatusResult
{
  /// <summary>
  /// Uses the same converter name as HtmlItemRendering.
  /// </summary>
  public QUASADEX.ObjectState State;

  public object Owner;

  public string StorageURI;
}
