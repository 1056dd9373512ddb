/*
 * Defines address book entries and the address book that holds them. An entry combines the names
 * from IAddressBookName with a key, a principal, a replacement priority and persistence and change
 * flags. It can be tested against a principal or a regular expression. The book exposes the active
 * user, registers entries from an untyped argument under an execution context, and looks entries
 * up by a string path.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Workspace.Results;

namespace QUASADEX.Interfaces
{
public interface IAddressBookName
{
    string AssignedName { get; }
    string DisplayName { get; }
    string QualifiedName { get; }
    string PublishedName { get; }
    IEnumerable<string> ReceivedNames { get; }
}

public interface IAddressBookEntry : IWorkspaceItem,
                                     IObjectWithState,
                                     IAddressBookName
{
    bool CanSetDisplayName { get; }

    object DebugState { get; }

    bool ForLookup { get; }

    bool IsDefault { get; }
    bool IsPersisted { get; }
    bool IsDeleted { get; }
    bool IsDirty { get; }

    string KeyID { get; }

    string[] Key { get; }

    IPrincipalHandle Principal { get; }
    int ReplacementPriority { get; }

    bool ShouldPersist { get; }

    void StartInquiry();
    void CompleteInquiry();

    void SetDisplayName(string name, AttributeOrigin origin);

    bool Represents(IPrincipalHandle principal);

    bool Match(Regex filter);

    /// <summary>
    /// Returns an IAddressBookEntry, so the result may be a different instance from the entry it is
    /// called on.
    /// </summary>
    IAddressBookEntry FromPersisted();
    void WasPersisted();
    void WasUpdated();

    IEnumerable<AddressBookNameResult> GetNames();

    IEnumerable<ActionCommandDescriptor> GetActions(WorkspaceActionQuery query);
}

public interface IAddressBook : IWorkspaceItem,
                                IHandle
{
    //
    // Description
    //
    IAddressBookEntry ActiveUser { get; }

    //
    // Execution
    //
    void WaitReady();

    /// <summary>
    /// options defaults to null, so callers may pass just the context and the argument.
    /// </summary>
    IAddressBookEntry Register(IExecutionContext ec, object argument, AddressBookRegisterOptions options = null);

    /// <summary>
    /// Returns a sequence, so one path can match zero, one or many entries.
    /// </summary>
    IEnumerable<IAddressBookEntry> Lookup(string[] path);

    void SetWorkspace(IWorkspaceObject argument);
}
}
