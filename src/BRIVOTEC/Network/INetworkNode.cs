using System.Collections.Generic;
using System.Threading.Tasks;
using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Network
{
    /// <summary>
    /// Represents an bound network identity with fixed address and logical processing capabilities.
    /// </summary>
    public interface INetworkNode
    {
         /// <summary>
         /// Address fixed for the node's lifetime.
         /// </summary>
         NetworkAddress Address { 
             get; 
         }
         /// <summary>
         /// Process a message addressed to this node. Used by the local adapter to dispatch to local services.
         /// </summary>
         IEnumerable<Message> Transact(Message message);
    }
    /// <summary>
    /// Abstraction for a structure / instance acting on behalf of a registered or attached network
    /// entity.
    /// </summary>
    public interface INetworkNodeAsync : INetworkNode
    {
        /// <summary>
        /// Asynchronous Transact; the result is an array of zero or more reply messages rather than
        /// a lazy sequence.
        /// </summary>
        Task<Message[]> TransactAsync(Message message);
	}
}
