using Cube.Attributes;

namespace Cube.Interface
{
    /// <summary>
    /// Maps arguments of HEAD operation.
    /// </summary>
    public class HeadParameters
    {
        /// <summary>
        /// Constructs a default instance.
        /// </summary>
        public HeadParameters() { }

        /// <summary>
        /// Constructs an instance and sets Cube Retention Policy context.
        /// </summary>
        /// <param name="retention">Cube Storage Extension Rules record to set.</param>
        public HeadParameters(RetentionParameters retention) 
        { 
            // Supplying a retention record always implies a policy update.
            UpdatePolicy = true; 
            Retention = retention; 
        }

        /// <summary>
        /// Gets or sets Cube Retention to update.
        /// </summary>
        public bool UpdatePolicy;

        /// <summary>
        /// Gets or sets Cube Retention singleton structure representing the manipulation instructions.
        /// </summary>
        public RetentionParameters Retention;

        /// <summary>
        /// Explicitly overrides the current aggregate content ownership query protocol selector.
        /// </summary>
        public object QueryPolicy;

        /// <summary>
        /// Gets or sets value that indicates, whether to exclude storage locations from the query result.
        /// </summary>
        public bool NoLocations;

        /// <summary>
        /// Gets or sets value that indicates, whether to include content length in the query result.
        /// </summary>
        public bool WantSize;

        /// <summary>
        /// Gets or sets value that indicates, whether to insert the anchor's retention record into
        /// response of a query. T hereby the default value of 1 retention record per QR class is given
        /// on the operation.
        /// </summary>
        public bool QueryDefaultPolicy;

        /// <summary>
        /// Gets or sets a generic result context object.
        /// </summary>
        [NotSerialized]
        public object Context;
    }
}
