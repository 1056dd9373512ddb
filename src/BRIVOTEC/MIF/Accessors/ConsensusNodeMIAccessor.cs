/*
 * Exposes a consensus node's state to management queries as record sets. Query reads the first
 * path segment of the request and chooses which record sets to attach. With an empty path it
 * returns the node's own summary plus the list of contingent nodes; "ContingentNodes" returns only
 * the list. Each contingent node becomes one route row, enriched from the node's routing table
 * when a route for that address exists. Errors are reported in the result's ErrorMessage, not
 * thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.Consensus;
using BRIVOTEC.Contingent;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.Network;

using MIF;
using MIF.Data;
using MIF.Converters;
using Common;
using BRIVOTEC.MIF.Data.Consensus;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.MIF.Accessors
{
    class ConsensusNodeMIAccessor : IMIComponentAccessor
    {
        IConsensusNode Node { get; }

        INetworkAdapter Adapter => Node.Adapter;

        public ConsensusNodeMIAccessor(IConsensusNode cnode)
        {
            Node = cnode;
        }

        /// <summary>
        /// Runs synchronously and wraps the result in a completed Task. Origin is set before the
        /// try block, so an error result still names this accessor.
        /// </summary>
        public Task<MIResult> Query(MIQuery query)
        {
            var result = new MIResult();
            var analyzer = new MIQueryAnalyzer(query);
            result.Origin = GetType().Name;

            try
            {
                if (analyzer.NumberOfSegments == 0)
                {
                    // WithRecordSet's return value is assigned back each time, so the second call
                    // builds on the first.
                    result = result
                        .WithRecordSet(GetNodeRS());

                    result = result
                        .WithRecordSet(GetContingentNodesRS());
                }
                else
                {
                    var next = analyzer.Names.First();

                    switch (next)
                    {
                        case "ContingentNodes":

                            result = result
                                .WithRecordSet(GetContingentNodesRS());
                            break;

                        default:
                            // An unknown segment lands in the catch block below and becomes
                            // ErrorMessage instead of escaping the method.
                            throw new NotSupportedException($"E5212-08: CUBE consensus node accessor query {analyzer.Path.Quote()} was not supported.");
                    }
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.ToSummaryString();
            }

            return Task.FromResult(result);
        }

        MIRecordSet GetNodeRS()
        {
            var mi = new ConsensusNodeMI();

            mi.Address = Node.Address.ToString();
            mi.NetworkName = Node.Address.NetworkName;
            mi.KeyIdentifier = Node.Address.PublicKey.KeyIdentifier;
            mi.IsActive = Node.IsReady;
            // With no routing table the count reads 0 rather than failing.
            mi.NumberOfRoutes = Node.RT?.NumberOfRoutes ?? 0;

            var monitor = Node.Contingent;

            // Without a contingent, NumberOfConsensusNodes stays 0 and SOCMID stays null.
            if (monitor != null)
            {
                mi.NumberOfConsensusNodes = monitor.NumberOfConsensusNodes;
                mi.SOCMID = monitor.SOCMID.To20String();
            }

            mi.RefreshRate = Node.RefreshMonitor.RefreshRate;
            mi.StartTime = Node.StartTime;
            // Computed at query time, so a StartTime 90 minutes before the call gives an UpTime of
            // 1:30:00.
            mi.UpTime = DateTime.UtcNow - Node.StartTime;

            mi.RoutingVersion = Node.Routing.Version;
            mi.UrnCount = Node.Routing.Quotient;

            return MIRecordSetFactory.CreateSelf<ConsensusNodeMI>(mi);
        }

        MIRecordSet GetCollectionRS()
        {
            var result = MIRecordSetFactory.CreateCollection(new MICollection ("ContingentRoutes"));

            return result;
        }

        MIRecordSet GetContingentNodesRS()
        {
            // Produces one row per contingent node monitor, converted by ConvertRoute.
            return MIRecordSetFactory.Create("ContingentNodes", Node.Contingent.Nodes.Select(ConvertRoute));
        }

        ConsensusRouteMI ConvertRoute(IContingentNodeMonitor argument)
        {
            var route = new ConsensusRouteMI();
            route.Address = argument.Address.ToString();
            route.NetworkName = argument.Address.NetworkName;

            route.IsMember = argument.IsMember;
            route.IsLocal = argument.IsLocal;
            route.IsServiceAssigned = argument.IsServiceAssigned;
            route.IsStatusPending = argument.IsStatusPending;
            route.IsSynchronized = argument.IsSynchronized;

            route.Synchronization = argument.Synchronization.ToString();

            // The route lookup uses the monitor's address. When no route is found, NumberOfKeys
            // and Version keep their default 0.
            var rv = Node.RT.GetRoute(argument.Address);

            if (rv != null)
            {
                route.NumberOfKeys = rv.Quotient;
                route.Version = rv.Version;
            }

            return route;
        }
    }
}
