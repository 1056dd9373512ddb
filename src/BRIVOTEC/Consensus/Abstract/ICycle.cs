using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// The ring of candidates a consensus key congregates over.
    /// </summary>
    public interface ICycle
    {
        CycleIdentifier ID { get; }
        Candidate[] Candidates { get; }
        NetworkAddress[] Members { get; }
        bool Contains(NetworkAddress address);
        /// <summary>
        /// The candidate the given number of steps away from self along the cycle.
        /// </summary>
        Candidate GetCandidate(NetworkAddress self, int position);
    }
}
