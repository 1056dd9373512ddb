/*
 * Renders management-information query results as fixed-width text lines for debugging: an
 * adapter's routing table and connections, and a service catalog's publications. Each method
 * parses a query by name and runs it through the accessor that CubeMifAccessorFactory returns for
 * the object. It then blocks on the task's Result and formats only items of the expected type from
 * the first record set. When there is no record set it returns an empty string.
 */
using BRIVOTEC.MIF;
using BRIVOTEC.MIF.Data.Network;
using BRIVOTEC.Network;
using MIF;
using MIF.Data;
using System;
using System.Linq;
using System.Text;

namespace BRIVOTEC.Utilities
{
    using global::BRIVOTEC.Network.Abstract;

    public class CubeMifResultFormatter
    {
        public static string RoutesToDebugString(INetworkAdapter adapter)
        {
            var
                sb = new StringBuilder();
            var
                query = new MIQueryParser().Parse("Routes");
            var
                result = ((global::MIF.IMISource)CubeMifAccessorFactory.GetAccessor(adapter)).Query(query).Result;
            var
                recordset = result.RecordSets.FirstOrDefault();

            if (recordset != null)
            {
                foreach (var item in recordset.Items.OfType<NetworkRouteMI>())
                {
                    sb.Append("D4852-05: ");
                    sb.AppendFormat("|{0,-16}", item.NetworkName);
                    sb.AppendFormat("|{0,-16}", item.ViaName);
                    // A negative metric prints "xxx" for an expired route and "---" otherwise; a
                    // metric of 3 prints as "  3" in the three-wide column.
                    sb.AppendFormat("|{0,3}", item.Metric < 0 ? (item.IsExpired ? "xxx" : "---") : item.Metric.ToString());
                    sb.Append("|" + item.Address);
                    sb.Append("|" + item.Via);
                    sb.Append("|" + item.LastModified.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        public static string ServiceCatalogToDebugString(IServiceCatalog catalog)
        {
            var
                now = DateTime.UtcNow;
            var
                sb = new StringBuilder();
            var
                query = new MIQueryParser().Parse("ServicePublication");
            var
                result = ((global::MIF.IMISource)CubeMifAccessorFactory.GetAccessor(catalog)).Query(query).Result;
            var
                recordset = result.RecordSets.FirstOrDefault();

            if (recordset != null)
            {
                foreach (var item in recordset.Items.OfType<ServicePublicationMI>())
                {
                    var dt = item.Expires;
                    // Shows the seconds until expiry with three decimals, negative once the time
                    // has passed, or "-" when Expires is unset. Example: an expiry 12.5 s ahead
                    // gives "   12.500s", padded to ten characters.
                    var timeleft = (dt == default ? "-" : (dt - now).TotalSeconds.ToString("0.000") + "s").PadLeft(10);

                    sb.AppendLine("D4852-04: "+item.Name.PadRight(30)+"|"+item.ServiceAddress+"|"+item.AdapterAddress+"|"+item.Origin+"|"+timeleft);
                }
            }

            return sb.ToString();
        }

        public static string ConnectionsToDebugString(INetworkAdapter adapter)
        {
            var
                sb = new StringBuilder();
            var
                query = new MIQueryParser().Parse("Connections");
            var
                result = ((global::MIF.IMISource)CubeMifAccessorFactory.GetAccessor(adapter)).Query(query).Result;
            var
                recordset = result.RecordSets.FirstOrDefault();

            if (recordset != null)
            {
                foreach (var item in recordset.Items.OfType<ConnectionMI>())
                {
                    // Prints "C" when connected and "_" otherwise, then the direction "in" or
                    // "out", then the error text.
                    sb.AppendFormat("E4851-20: {0,-20}|{1,-12}|{2}|{3,-5}|{4}", item.RemoteEP, item.RemoteAddress, item.Connected ? "C" : "_", item.Inbound ? "in" : "out", item.Error);
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }
    }
}
