/*
 * Chooses the consensus members of a contingent from trust relations. Nodes whose address has a
 * subject are compared in pairs, and each pair the certificate store reports as mutually trusting
 * becomes an edge in a symmetric adjacency matrix. The first clique that BronKerbosch.GetCliques
 * returns for that graph becomes the member set, and having fewer than two such nodes, or no
 * clique at all, yields an empty array.
 */
using System.Linq;

using Common;
using BRIVOTEC.Consensus;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Contingent
{
    internal class ContingentMembershipAnalysis
    {
        public IContingentMonitor Contingent { get; }
        public ICertificateStore Certificates { get; }
        /// <summary>
        /// Used only in ToString, so log lines from this analysis carry the owner's tag.
        /// </summary>
        public string Tag;

        #region CTOR/DTOR

        public ContingentMembershipAnalysis (IContingentMonitor contingent, ICertificateStore certificates)
        {
            Contingent = contingent;
            Certificates = certificates;
        }
        #endregion

        #region Properties

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(ContingentMembershipAnalysis));

        #endregion

        public override string ToString ()
        {
            return "CCMA(" + Tag + ")";
        }

        #region Utility
      
        /// <summary>
        /// Pads the object's name to 30 characters so the messages line up in the log.
        /// </summary>
        protected void Trace (bool condition, string message, params object [] data)
        {
            if (condition) {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        protected void Warning (bool condition, string message, params object [] data)
        {
            if (condition) {
                Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }
        #endregion
        #region Monitors

        public IContingentNodeMonitor [] GetConsensusNodes ()
        {
            IContingentNodeMonitor [] anodes = Contingent.Nodes.Where(e => e.Address.HasSubject).ToArray();
            IContingentNodeMonitor [] members;

            // Example: with one qualifying node the result is empty, so a lone node never forms a
            // member set on its own.
            if (anodes.Length < 2) {
                Trace(Verbose, "M5209-11: contingent analysis found only one node, skip.");
                members = new IContingentNodeMonitor [0];
            } else {
                int n = anodes.Length;
                SparseMatrix <int> m = new SparseMatrix <int>(n, n);
           
                Trace(Verbose, "M4749-02: contingent analysis with " + n.ToString() + " node(s) ...");

                // Only the upper triangle, where j > i, is visited, so each pair is checked once
                // and both cells are set. Example: n = 3 checks (0,1), (0,2) and (1,2).
                for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                if (i != j) {
                    if (Certificates.AreMutuallyTrusting(anodes [i].Subject, anodes [j].Subject)) {
                        m.Set(i, j, 1);
                        m.Set(j, i, 1);
                    }
                }

                Trace(Verbose, "M4749-02: contingent analysis undirected adjacency matrix:",
                    m.ToDebugString());
                // FirstOrDefault gives null when GetCliques yields nothing, which is handled by
                // the else branch below.
                var cliques = BronKerbosch.GetCliques(m).FirstOrDefault();

                if (cliques != null) {
                    // Clique entries are matrix indices, which map back to positions in anodes.
                    members = cliques.Select(e => anodes [e]).ToArray();
                }
                else {
                    Trace(Verbose, "M5235-01: contingent analysis no clique, skip.");
                    members = new IContingentNodeMonitor [0];
                }

                Trace(Verbose, "M4749-02: contingent clique with " + members.Length.ToString() + " nodes found: (" +
                    members.Select(e => e.Address.NetworkName).ToSeparatorList() + ")");
            }

            return members;
        }
        #endregion
    }
}
