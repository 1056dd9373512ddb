using Cube.Interface.Bulk;

namespace Cube.Interface
{
    /// <summary>
    /// Maps result of retention policy manipulation.
    /// </summary>
    /// <remarks>
    /// Cube Retention Policy clipboards are returned in array-formatted payload bins
    /// propagated alongside with the operation.
    /// </remarks>
    public class RetentionResult
    {
        /// <summary>
        /// Gets or sets number of affected policy bundles.
        /// </summary>
        public int AffectedCount;

        /// <summary>
        /// Gets or sets affected policy clipboard by anchor key and effective policy class.
        /// </summary>
        public object AffectedStreams;

        /// <summary>
        /// Gets or sets Cube Retention Policy clipboard payload.
        /// </summary>
        public RetentionBulkContainer Retention;
    }
}
