namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// CubeNamespaceURIs
    ///
    /// <summary>
    /// Defines xml-namespaces for the report data classes. These namespaces
    /// are intended for xml serialization and deserialization.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public static class CubeNamespaceURIs
    {
        /// <summary>
        /// Namespace URI for the storage utilization report detail.
        /// </summary>
        public const string StorageUtilizationReport =
            "quasadex:2119:storage-utilization-report";

        /// <summary>
        /// Namespace URI for the routing identification data
        /// </summary>
        public const string RoutingIdentificationDataReport =
            "quasadex:2151:routing-identification-data";

        /// <summary>
        /// Namespace URI for the consensus node counter report data.
        /// </summary>
        public const string ConsensusNodeCounterDataReport =
            "quasadex:2446:consensus-node-counter-data";

        /// <summary>
        /// Namespace URI for the command statistics data
        /// </summary>
        public const string StatisticsReport =
            "quasadex:2152:cube-statistics-report";

        /// <summary>
        /// Namespace URI for the cube node communication status
        /// report data.
        /// </summary>
        public const string CommunicationStatusReport =
            "quasadex:2267:cube:status:communication";

        /// <summary>
        /// Namespace URIs for the cube node performance
        /// report data.
        /// </summary>
        public const string PerformanceReport =
            "quasadex:2785:cube:node:performance-data";

        /// <summary>
        /// Namespace URI for the contingent network report data.
        /// </summary>
        public const string ContingentNetworkReport =
            "quasadex:2182:contingent-network-data";
    }
}
