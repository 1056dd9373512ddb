/*
 * HTTP server variant that publishes management information through the MIF library. It registers
 * itself with MIManager under its Label while starting and again once running, and it unregisters
 * in the final state. A query with no path segments returns the server summary plus a list of the
 * two collections, Connections and VirtualDirectory. A first segment naming one of those
 * collections returns its records.
 */
using System.Linq;
using System;
using System.Threading.Tasks;
using Common;
using Communication.Server.HTTP.Abstract;
using MIF;
using MIF.Converters;
using MIF.Data;

namespace Communication.Server.HTTP
{
    using Interfaces.HTTP.MIF;
    using Implementation.Server;

    public class HttpServerMif : HttpServer, IMISource
    {
        /// <summary>
        /// Recorded when the server enters Running, and reported only while it is still running.
        /// </summary>
        DateTime _starttime;

        Task<MIResult> IMISource.Query(MIQuery query)
        {
            MIResult r;

            MIQueryAnalyzer a = new MIQueryAnalyzer(query);
            r = new MIResult();
            r.Origin = this.GetType().Name;

            // An empty query path gives the root view: the server record plus the collection list.
            if (0 == a.NumberOfSegments)
            {
                r = r
                    .WithRecordSet(GetServerRS())
                    .WithRecordSet(GetCollectionsRS());
            }
            else
            {
                // Only the first segment is examined, and any further segments have no effect.
                string name = a.Names.First();
                switch (name)
                {
                    case "Connections":
                        r = r.WithRecordSet(GetConnectionsRS());
                        break;
                    case "VirtualDirectory":
                        r = r.WithRecordSet(GetVirtualDirectoriesRS());
                        break;
                    default:
                        // Unknown names fail the query with NotSupportedException instead of
                        // returning an empty result.
                        throw new NotSupportedException("E4093-01: HTTP server MI segment " + name.Quote() + " was not accepted.");
                }
            }

            // The result is built synchronously, so the task is already complete when it is
            // returned.
            return Task.FromResult(r);
        }

        protected override void OnStateChanged(HttpServer00Abstract.StateBase sold, HttpServer00Abstract.StateBase snew)
        {
            // The base handler runs before any registration change.
            base.OnStateChanged(sold, snew);

            if (snew is HttpServer00Abstract.Starting)
            {
                this.OnMIRegister();
            }
            else if (snew is HttpServer00Abstract.Running)
            {
                _starttime = DateTime.UtcNow;
                // Registration is repeated here after the one made while Starting, keyed by Label
                // both times.
                this.OnMIRegister();
            }
            else if (snew is HttpServer00Abstract.Final)
            {
                MIManager.Instance.UnRegister(this);
            }
        }

        private void OnMIRegister()
        {
            MIManager.Instance.Register(this, new MISourceParameters() { Key = this.Label });
        }

        private MIRecordSet GetCollectionsRS()
        {
            MIRecordSet rs = MIRecordSetFactory.CreateCollection(
                new MICollection("Connections"),
                new MICollection("VirtualDirectory")
                );
            return rs;
        }

        private MIRecordSet GetConnectionsRS()
        {
            // Only sessions that are HttpContextLocal instances appear; other session objects are
            // filtered out.
            return MIRecordSetFactory.Create("Connections", this.GetSessions().OfType<HttpContextLocal>().Select(x => ConvertContextToMI(x)));
        }

        private MIRecordSet GetVirtualDirectoriesRS()
        {
            return MIRecordSetFactory.Create("VirtualDirectory", this.GetRoutingEntries().Select(x => ConvertRoutingEntry(x)));
        }

        private MIRecordSet GetServerRS()
        {
            return MIRecordSetFactory.CreateSelf<HttpServerMI>(GetServerMI());
        }

        private HttpServerMI GetServerMI()
        {
            HttpServerMI smi = new HttpServerMI();
            smi.EndPoint = this.EndPoint?.ToString();
            smi.Running = this.State is HttpServer00Abstract.Running;
            smi.ConnectionCount = this.ConnectionCount;
            smi.Implementation = this.GetType().AssemblyQualifiedName;
            // StartTime stays unset unless the state is Running, so a stopped server shows no
            // start time.
            if (this.State is HttpServer00Abstract.Running)
                smi.StartTime = _starttime;
            return smi;
        }

        private HttpConnectionMI ConvertContextToMI(HttpContextLocal context)
        {
            HttpConnectionMI hcm = new HttpConnectionMI();
            hcm.RemoteEndPoint = context.ClientIP?.ToString();
            hcm.LocalEndPoint = context.ServerIP?.ToString();
            hcm.BytesReceived = context.BytesReceived;
            hcm.BytesSent = context.BytesSent;
            hcm.StartTime = context.StartTime;
            return hcm;
        }

        private HttpVirtualDirectoryMI ConvertRoutingEntry(HttpServer00Abstract.RoutingEntry entry)
        {
            HttpVirtualDirectoryMI hvdm = new HttpVirtualDirectoryMI();
            // A mapping without a route handler yields a record with only Path filled.
            Type rt = entry.RouteHandler?.GetType();
            if (null != rt)
            {
                hvdm.HandlerTypeName = rt.Name;
                hvdm.HandlerTypeReference = rt.AssemblyQualifiedName;
            }
            hvdm.Path = entry.Prefix;
            return hvdm;
        }
    }
}
