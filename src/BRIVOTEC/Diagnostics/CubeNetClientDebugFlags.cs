/*
 * Declares empty marker classes for the consensus client, arranged in three separate hierarchies
 * with no shared base. Each class has no members, so it means something only through its type
 * identity and the base it derives from. Code that holds the base type can also accept any of its
 * subclasses.
 */
#region BRIVOTEC.Common/CubeNetClientDebugFlags.cs
namespace BRIVOTEC.Diagnostics
{
    /// <summary>
    /// Root of the client and operation flags, with twelve direct subclasses covering I/O, state,
    /// events, operation detail and the four contingent operations.
    /// </summary>
    public class ConsensusClientTraceFlag
    {

    }

    public class ConsensusClientIOTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusClientStateTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusClientEventsTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusOperationWarningsTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusOperationVerboseTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusOperationStateTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusOperationCallTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ConsensusOperationIOTraceFlag : ConsensusClientTraceFlag
    {
    }

    /// <summary>
    /// The four contingent flags, for PUT, GET, HEAD and RETAIN, derive directly from the client
    /// root and not from each other.
    /// </summary>
    public class ContingentPUTOperationTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ContingentGETOperationTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ContingentHEADOperationTraceFlag : ConsensusClientTraceFlag
    {
    }

    public class ContingentRETAINOperationTraceFlag : ConsensusClientTraceFlag
    {
    }

    /// <summary>
    /// Second root, with three subclasses. It is unrelated to ConsensusClientTraceFlag.
    /// </summary>
    public class ConsensusStateTraceFlag
    {
    }

    public class ConsensusWinnerTraceFlag : ConsensusStateTraceFlag
    {
    }

    public class ConsensusMasteringTraceFlag : ConsensusStateTraceFlag
    {
    }

    public class ConsensusDSTraceFlag : ConsensusStateTraceFlag
    {
    }

    /// <summary>
    /// Third root, with a single subclass.
    /// </summary>
    public class ConsensusReplicationTraceFlag
    {

    }

    public class ConsensusReplicationStateTraceFlag : ConsensusReplicationTraceFlag
    {
    }
}
#endregion
