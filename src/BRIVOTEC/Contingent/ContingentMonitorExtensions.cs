/*
 * Builds a debug listing of a monitor's nodes, one line per node: its address, its debug state, a
 * fixed-width row of flag letters and its synchronization state. When a routing table is supplied,
 * it adds a flag for nodes that have a route.
 */
using System.Linq;
using System.Text;

using Common;

using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;

using BRIVOTEC.Network;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Contingent
{
    public static class ContingentMonitorExtensions
    {
        // used for debugging, lists all the nodes from the monitors perspective
        public static string ToDebugString (
            this IContingentMonitor monitor, 
            IContingentRoutingTable rt = null)
        {
            var sb = new StringBuilder();

            foreach (var entry in monitor.Nodes) {
                var cs = entry.CertificateStatus ?? new CertificateSubjectStatus();
                // Without a routing table, rv stays null and the route flag is left blank.
                var rv = rt != null ? rt.GetRoute(entry.Address) : null;

                // Flag columns in order: A active, L local, M member, S service assigned, >
                // certificate received, < certificate issued, S synchronization completed, R route
                // known. A blank keeps each column aligned.
                sb.AppendLine("D4748-09: " +
                    (entry.Address.ToPrintableString()).PadRight(12) + " " +
                    (entry.DebugState.SQLIDQuote()).PadRight(16) + " " +
                    (entry.IsActive ? "A" : " ") +
                    (entry.IsLocal ? "L" : " ") +
                    (entry.IsMember ? "M" : " ") +
                    (entry.IsServiceAssigned ? "S" : " ") +
                    (entry.WasCertReceived ? ">" : " ") +
                    (entry.WasCertIssued ? "<" : " ") +
                    (entry.Synchronization == SynchronizationState.Completed ? "S" : " ") +
                    (rv != null ? "R" : " ") + " " +
                    (entry.Synchronization.ToString()).SQLIDQuote().PadRight(16));
            }

            return sb.ToString();
        }
    }
}
