/*
 * Exposes a network adapter to management queries. Query picks record sets from the first path
 * segment. An empty path returns the adapter summary plus the names of the three child
 * collections. "Connections", "ServiceCatalog" and "Routes" return those lists, built by mapping
 * each connector or logical destination to a flat record. Any exception, including an unknown
 * segment, ends up in the result's ErrorMessage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.MIF.Data.Network;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical.Data;
using MIF;
using MIF.Data;
using MIF.Converters;
using Common;
using Common.Buffering;

namespace BRIVOTEC.MIF.Accessors
{
    class NetworkAdapterMIAccessor : IMIComponentAccessor
    {
        protected INetworkAdapter Adapter { get; }

        /// <summary>
        /// A null adapter is rejected here, so later members can dereference Adapter without
        /// checks.
        /// </summary>
        public NetworkAdapterMIAccessor(INetworkAdapter adapter) 
        {
            Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        public Task<MIResult> Query(MIQuery query)
        {
            var result = new MIResult();
            var analyzer = new MIQueryAnalyzer(query);
            result.Origin = GetType().Name;

            try
            {
                if (analyzer.NumberOfSegments == 0)
                {
                    // The summary record comes first, then the collection list that advertises the
                    // names the switch below accepts.
                    result = result
                        .WithRecordSet(GetAdapterRS());

                    result = result
                        .WithRecordSet(GetCollectionRS());
                }
                else
                {
                    var next = analyzer.Names.First();

                    switch (next)
                    {
                        case "Connections":

                            result = result
                                .WithRecordSet(GetConnectionsRS());
                            break;

                        case "ServiceCatalog":
                            result = result
                                .WithRecordSet(GetServiceCatalogRS());
                            break;

                        case "Routes":
                            result = result
                                .WithRecordSet(GetRoutesRS());
                            break;

                        default:
                            // An unknown segment is caught below and reported in ErrorMessage.
                            throw new NotSupportedException($"E4119-09: TODO: query {analyzer.Path.Quote()}.");
                    }
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.ToSummaryString();
            }

            return Task.FromResult(result);
        }

        MIRecordSet GetCollectionRS()
        {
            // These names must match the cases in Query's switch for a client to follow them.
            return MIRecordSetFactory.CreateCollection(
                new MICollection("Connections"),
                new MICollection("ServiceCatalog"),
                new MICollection("Routes")
                );
        }

        MIRecordSet GetAdapterRS()
        {
            var nmi = new NetworkAdapterMI();

            nmi.LocalAddress = Adapter.LocalAddress.ToString();
            // Reads the process-wide buffer pool singleton, so the figure is the same for every
            // adapter.
            nmi.BufferPoolUsage = BufferPool.Instance.BytesUsed;
            nmi.Implementation = Adapter.GetType().FullName;

            return MIRecordSetFactory.CreateSelf(nmi);
        }

        MIRecordSet GetConnectionsRS()
        {
            var result = MIRecordSetFactory.Create("Connections", Adapter.Connections.Select(ConvertConnectionMI));

            return result;
        }

        MIRecordSet GetRoutesRS()
        {
            return MIRecordSetFactory.Create("Routes", Adapter.Entries.Select(ConvertRoute));
        }

        /// <summary>
        /// Returns null when the adapter offers no IServiceCatalog service. Otherwise it borrows
        /// ServiceCatalogMIAccessor's rows, so the record set is named "ServicePublication".
        /// </summary>
        MIRecordSet GetServiceCatalogRS()
        {
            MIRecordSet result = null;

            if (Adapter.TryGetService<IServiceCatalog>(out var catalog))
            {
                result = new ServiceCatalogMIAccessor(catalog)
                    .GetCatalogRS();
            }

            return result;
        }

        static ConnectionMI ConvertConnectionMI(IConnector connector)
        {
            var mi = new ConnectionMI();

            mi.LocalAddress = connector.LocalAddress.ToString();
            // The remote and endpoint fields use null-conditional access and stay null when the
            // connector lacks them. LocalAddress does not.
            mi.RemoteAddress = connector.RemoteAddress?.ToPrintableString();
            mi.RemoteEP = connector.RemoteEP?.ToString();
            mi.LocalEP = connector.LocalEP?.ToString();
            mi.Connected = connector.IsConnected;
            mi.Inbound = connector.IsInbound;
            mi.Error = connector.Error?.ToSummaryString();

            return mi;

        }

        /// <summary>
        /// A destination that has a best route is described through that route. Otherwise only
        /// destination fields are filled, and Metric -1 marks that no route exists.
        /// </summary>
        static NetworkRouteMI ConvertRoute(ILogicalDestination entry)
        {
            NetworkRouteMI result;

            var route = entry.BestRoute;

            if (route != null)
            {
                result = ConvertRoute(entry, route);
            }
            else
            {
                result = CreateFromLogicalDestination(entry);
                result.LastModified = entry.LastModified;
                result.IsExpired = entry.IsExpired;
                result.Metric = -1;
            }

            return result;
        }

        /// <summary>
        /// Fills the two destination fields shared by both route shapes from the same address, in
        /// its plain and printable forms.
        /// </summary>
        static NetworkRouteMI CreateFromLogicalDestination(ILogicalDestination entry)
        {
            var mi = new NetworkRouteMI();
            mi.Address = entry.DestinationAddress.ToString();
            mi.NetworkName = entry.DestinationAddress.ToPrintableString();

            return mi;
        }

        static NetworkRouteMI ConvertRoute(ILogicalDestination entry, ILogicalRoute argument)
        {
            var mi = CreateFromLogicalDestination(entry);
            
            mi.Metric = argument.Metric;
            mi.Via = argument.AdapterAddress.ToString();
            mi.ViaName = argument.AdapterAddress.ToPrintableString();
            mi.LastModified = entry.LastModified;
            // IsLocal is true only for an ILocalRoute, and Service then carries the type name of
            // that route's node. For any other route Service is null.
            mi.IsLocal = argument is ILocalRoute;
            mi.Service = (argument as ILocalRoute)?.Node.GetType().Name;

            return mi;
        }
    }
}
