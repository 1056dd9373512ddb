using BRIVOTEC.Consensus.Data;

namespace BRIVOTEC.Consensus.Client
{
    /// <summary>
    /// Receives the consensus keys a contingent client node is notified of.
    /// </summary>
    public interface IContingentClientNotificationListener
    {
        void Notify(ConsensusKey key);
    }
}
