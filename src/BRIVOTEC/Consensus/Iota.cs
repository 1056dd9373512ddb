using Common;

namespace BRIVOTEC.Consensus
{
    /// <summary>
    /// Debug trace of the distributed state cache and repository: one line naming the node and
    /// the tracing component's log identifier.
    /// </summary>
    static class Iota
    {
        public static void Trace(IConsensusNode node, string logid, string message)
        {
            Log.Create(LogSeverity.Debug)
                .WithHeader("[{0}:{1}] {2}", node?.Address, logid, message)
                .Submit();
        }
    }
}
