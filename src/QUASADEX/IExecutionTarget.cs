using System;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX
{

/// <summary>
/// Created through an object factory. Execute is the single entry point that runs commands against
/// a session.
/// </summary>
[ObjectFactory]
public interface IExecutionTarget : IDisposable
{
    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Execute:
    // --------
    // This is the core of command execution.
    //
    // Parameters:
    // command - Command to be executed.
    // options - Options to control the execution.
    //
    // Return values:
    // Command result.
    //
    //

    object Execute(object command, QUASADEX.Interfaces.ExecutionOptions options = null);

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // IsTerminated:
    // -------------
    // This method gets whether the execution target is terminated or not.
    //
    //

    bool IsTerminated { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // TargetIdentifier:
    // -----------------
    // This property returns the session identifier of the executuion target.
    //

    SessionIdentifier TargetIdentifier { get; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // URI:
    // ----
    // This method returns a canonical URI for the execution target.
    //
    //

    string URI { get; }
}

}
