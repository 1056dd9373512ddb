namespace Cube.Interface.Certificates
{
    /* ---------------------------------------------------------------------- */
    ///
    /// NodeServiceLevelExtensions - NodeServceLevel extension methods
    ///
    /* ---------------------------------------------------------------------- */
    public static class NodeServiceLevelExtensions
    {
        /* ------------------------------------------------------------------ */
        ///
        /// IsConsensusMember
        ///
        /// <summary>
        /// True if the node is a consensus member.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool IsConsensusMember(this NodeServiceLevel level)
        {
            // Only ConsensusMember counts here; routing and storage members return false.
            switch (level) {
            case NodeServiceLevel.ConsensusMember: return true;
            default: break;
            }
            return false;
        }

        /* --------------------------------------------------------------------- */
        ///
        /// IsActiveNode
        ///
        /// <summary>
        /// True if the node is technically able to participate in the network.
        /// </summary>
        ///
        /* --------------------------------------------------------------------- */
        public static bool IsActiveNode(this NodeServiceLevel level) => IsStorageMember(level);

        /* --------------------------------------------------------------------- */
        ///
        /// IsUnavailable
        ///
        /// <summary>
        /// True if the node is not a member of the network because it's inactive
        /// or explicitly banned.
        /// </summary>
        ///
        /* --------------------------------------------------------------------- */
        public static bool IsUnavailable(this NodeServiceLevel level) => !IsActiveNode(level);

        /* --------------------------------------------------------------------- */
        ///
        /// IsStorageMember
        ///
        /// <summary>
        /// True if the node is at least a storage member level.
        /// </summary>
        ///
        /* --------------------------------------------------------------------- */
        public static bool IsStorageMember(this NodeServiceLevel level)
        {
            // These three levels are the active ones; every other level, including undefined enum
            // values, counts as unavailable.
            switch (level) {
            case NodeServiceLevel.ConsensusMember:
            case NodeServiceLevel.RoutingMember:
            case NodeServiceLevel.StorageMember:
                return true;
            default:
                break;
            }
            return false;
        }

        /* --------------------------------------------------------------------- */
        ///
        /// IsSufficient
        ///
        /// <summary>
        /// True if this level is sufficient enough to meet the required service
        /// level.
        /// </summary>
        ///
        /* --------------------------------------------------------------------- */
        public static bool IsSufficient(this NodeServiceLevel level, NodeServiceLevel required)
            => IsStorageMember(level) && !(required > level);
    }
}
