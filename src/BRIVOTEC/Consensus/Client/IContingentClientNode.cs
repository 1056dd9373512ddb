using System.Threading.Tasks;

using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Client
{
    /// <summary>
    /// A started client node of a contingent: runs operations against it and passes its
    /// notifications on.
    /// </summary>
    public interface IContingentClientNode
    {
        INetworkAdapter Adapter { get; }
        NetworkAddress[] ContingentNodes { get; }
        Task<Operation> Execute(Operation operation);
        /// <summary>
        /// Adds the listener, or removes it; the result tells whether the set changed.
        /// </summary>
        bool RegisterNotificationListener(IContingentClientNotificationListener listener, bool remove);
    }
}
