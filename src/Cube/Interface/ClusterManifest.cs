namespace Cube.Interface
{
    /// <summary>
    /// Completes critical properties of Cube Contingent Network to facilitate its bootstrapping.
    /// </summary>
    public class ClusterManifest
    {
        /// <summary>
        /// Gets or sets name of the contingent cube membership cluster.
        /// </summary>
        public string Contingent;

        /// <summary>
        /// Gets or sets list of contingent cluster authority anchor keys.
        /// </summary>
        public object[] Authorities;

        /// <summary>
        /// Gets or sets contingent cluster priority routing end-points.
        /// </summary>
        public CommunicationEndPoint[] EndPoints;

        /// <summary>
        /// Gets or sets value that indicates minimal preferred size of membership cluster.
        /// </summary>
        public int MinimalRouteCount;

        /// <summary>
        /// Gets or sets original Priority Router source memory.
        /// </summary>
        public object OriginalPR;

        /// <summary>
        /// Cube Storage Extension Rules URL to be observed in context of this cluster.
        /// </summary>
        public string SURURL;
    }
}
