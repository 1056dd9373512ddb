using DORLERIA.Changes;
using DORLERIA.Interfaces;

namespace DORLERIA.Interfaces;

/// <summary>
/// Defines the namespace-IO methods owned by implementation. The
/// public methods defined in <see cref="INamespaceNode"/>
/// </summary>
/// <remarks>
/// <p>
/// Used to isolate/prevent collapsed dependencies.
/// </p>
/// </remarks>
internal interface IRootNamespace
{
    /// <summary>
    /// Internal raise points for events, kept apart from the public node interface.
    /// </summary>
    void TriggerInserted(ChangeSet output);

    void TriggerCompleted(ChangeSet output);

    /// <summary>
    /// Called before a change is written, with the current write context.
    /// </summary>
    void BeforeWriteChange(IWriteContext write);
}
