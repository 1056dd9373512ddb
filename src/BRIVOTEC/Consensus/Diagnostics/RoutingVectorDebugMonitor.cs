/*
 * Compares a node's routing vector with a text snapshot saved earlier and logs a warning when they
 * differ. Capture must run before Check; without a file, Check compares against "(empty)" and
 * warns.
 */
using System;
using System.Linq;
using BRIVOTEC.Consensus.Data;
using Common;

namespace BRIVOTEC.Consensus.Diagnostics
{
    static class RoutingVectorDebugMonitor
    {
        public static void Capture(IConsensusNode node)
        {
            var filename = GetFileName(node);
            var data = RoutingToString(node.Routing);

            // Overwrites any earlier snapshot for the same file name.
            System.IO.File.WriteAllText(filename, data);
        }

        public static void Check(IConsensusNode node)
        {
            var was = RoutingFromFile(node);
            var is1 = RoutingToString(node.Routing);

            if (was != is1)
            {
                Common.Log.CreateWarning()
                    .WithHeader("R5211-05: CUBE node " + node.Address + " CRT check failed!")
                    .WithData(was, is1)
                    .Submit();
            }
        }

        private static string RoutingFromFile(IConsensusNode node)
        {
            var filename = GetFileName(node);

            return (System.IO.File.Exists(filename)) ? System.IO.File.ReadAllText(filename) : "(empty)";
        }

        private static string GetFileName(IConsensusNode node)
        {
            // A relative name, so the file lands in the process's current directory, and nodes
            // sharing a NetworkName share one file.
            return node.Address.NetworkName + ".crv.txt";
        }

        private static string RoutingToString(RoutingVector r)
        {
            // Example: version 7 with weights 3, 0, 5 gives "7:3 0 5". Quotient is not included,
            // so a quotient change alone passes Check.
            return r.Version.ToString() + ":" + string.Join(" ", r.Weights);
        }
    }
}
