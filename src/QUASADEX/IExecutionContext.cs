using System;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX
{

/// <summary>
/// Contexts nest through Parent; NestingLevel and IsTopLevel describe where this context sits in
/// that chain. Dispose ends the context.
/// </summary>
public interface IExecutionContext : IContextOperation, IDisposable
{
    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Cancel:
    // -------
    // This is used to cancel an execution.
    //
    //

    void Cancel();

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Collect:
    // --------
    // This method collects a return value and puts it in the scope at the
    // right nesting level for consumption through calls to Result.
    //
    // Parameters:
    // argument - Argument to potentially collect.
    // options  - How much to collect. Default is CollectOptions.Current.
    //
    //

    T Collect<T>(T argument, CollectOptions options = CollectOptions.Current);

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // ExportHandle:
    // -------------
    // This method passes an handle value to the namespace of the executing scope.
    //
    // Parameters:
    // argument - Handle to export.
    //
    // Return value:
    // True if the handle is exported.
    //
    // The transfer of a handle from a called pipeline is controlled by options
    // Export|Visible flags. To be exported the flags must contain
    // Export.
    //
    // The target of the export is the first context with nesting level less
    // than the context.
    //

    bool ExportHandle(IHandle argument);

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // IsCancelled:
    // ------------
    // This method returns if the execution has been cancelled.
    //
    //

    bool IsCancelled { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // IsRemote:
    // ---------
    // This method determines if the execution context is a remote target host.
    //
    //

    bool IsRemote { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // IsTopLevel:
    // -----------
    // This method determines if the execution context represents the top level context.
    //
    //

    bool IsTopLevel { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // NestingLevel:
    // -------------
    // This method returns the nesting level of a given context.
    //

    int NestingLevel { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Options:
    // --------
    // This method returns the configured execution options of the context.
    //
    //

    QUASADEX.Interfaces.ExecutionOptions Options { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Parent:
    // -------
    // This method returns the parent context. Null if no parent.
    //
    //

    IExecutionContext Parent { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Target:
    // -------
    // This method returns the target of the execution.
    //
    //

    IExecutionTarget Target { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Cancelled:
    // ----------
    // This event is fired when the execution context is cancelled.
    //
    //

    event EventHandler Cancelled;

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // GetUserState:
    // -------------
    // This method is used to retrieve online user state.
    //
    // id - Identifier for state.
    // includeancestors - Optional flag to include ancestors in the query. Default is true.
    //
    // Returns:
    // The user state, or null if no such state is defined.
    //
    //

    object GetUserState(string id, bool includeancestors=true);

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // SetUserState:
    // -------------
    // This method is used to set user state data.
    //
    // id - Identifier for state.
    // state - State object to be set. Null to release the state.
    //
    // Returns:
    // The previous state object, or null if no such state is defined or the state was null.
    //
    // The value of state is stored in the execution context of the caller, or in the parent
    // execution context if the caller made a remote call, since state is not sharable across
    // the call boundary.
    //

    object SetUserState(string id, object state);
}

}
