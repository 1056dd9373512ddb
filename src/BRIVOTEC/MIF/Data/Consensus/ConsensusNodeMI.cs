/*
 * Flat record of one consensus node's state. ConsensusNodeMIAccessor fills it and returns it as a
 * self record set.
 */
using System;
using Common;

namespace BRIVOTEC.MIF.Data.Consensus
{
    public class ConsensusNodeMI
    {
        public string Address;
        public bool IsActive;
        public bool IsLocal;
        public bool IsConsensusNode;
        public string KeyIdentifier;
        public string NetworkName;
        public int NumberOfConsensusNodes;
        public int NumberOfRoutes;
        public double RefreshRate;
        public long RoutingVersion;
        /// <summary>
        /// Holds the To20String form of the contingent's identifier, and stays null when the node
        /// has no contingent.
        /// </summary>
        public string SOCMID;
        public DateTime StartTime;
        public TimeSpan UpTime;
        public long UrnCount;
    }
}
