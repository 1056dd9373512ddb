using BRIVOTEC.Consensus.Data;

namespace BRIVOTEC.Consensus.Client
{
    /// <summary>
    /// Receives the notifications a contingent client node gets for subscribed keys.
    /// </summary>
    public interface IContingentClientNotificationListener
    {
        void Notify(ConsensusKey key);
    }
}
