using Cube.Interface.Network;

namespace Cube.Selection
{
    /// <summary>
    /// Manages the computation and updating of aggregated performance indices for Cube agency channels.
    /// </summary>
    /// <remarks>
    /// Intended to allow for qnaging future metrics, the current version provides simple combination
    /// of Cube.Selection.QoSManager metrics to allow for preference of better (by some ordering scheme)
    /// channels over worse ones.
    /// </remarks>
    public static class ChannelPerformanceAggregator
    {
        /// <summary>
        /// The index currently equals the channel's availability and nothing else.
        /// </summary>
        public static double ComputePerformanceIndex(ChannelPerformanceStatus status) => status.Availability;
        public static double ComputeRoutePriority(IRoute r)
        {
            // Every route gets the same priority of 1.0 at present, so routes cannot yet be
            // ordered by this value.
            var p = 1.0;
            return p;
        }
    }
}
