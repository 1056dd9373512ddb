/*
 * Exposes a network node to management queries as a single self record holding the node's address
 * and concrete type name.
 */
using System;
using System.Threading.Tasks;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.MIF.Data.Network;
using BRIVOTEC.Network;

using MIF;
using MIF.Data;
using MIF.Converters;

namespace BRIVOTEC.MIF.Accessors
{
    class NetworkNodeMIAccessor : IMIComponentAccessor
    {
        public INetworkNode Node { get; }

        public NetworkNodeMIAccessor(INetworkNode node)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
        }

        /// <summary>
        /// Only an empty path is handled. Unlike the other accessors, a nested path throws straight
        /// out of Query before any Task is returned, and Origin is never set.
        /// </summary>
        public Task<MIResult> Query(MIQuery query)
        {
            var result = new MIResult();
            var analyzer = new MIQueryAnalyzer(query);

            if (analyzer.NumberOfSegments == 0)
            {
                result = result.WithRecordSet(GetNodeRS());
            }
            else
            {
                throw new NotSupportedException($"E4123-01: MI node [{Node}] nested query was not supported.");
            }

            return Task.FromResult(result);
        }

        MIRecordSet GetNodeRS()
        {
            return MIRecordSetFactory.CreateSelf(ConvertToNodeMI(Node));
        }

        NetworkNodeMI ConvertToNodeMI(INetworkNode node)
        {
            var nm = new NetworkNodeMI();
            nm.Address = node.Address.ToString();
            nm.Implementation = node.GetType().FullName;

            return nm;
        }
    }
}
