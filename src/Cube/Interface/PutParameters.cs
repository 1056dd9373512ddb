namespace Cube.Interface
{
    /// <summary>
    /// Specifies invocation parameters for PUT operation.
    /// </summary>
    public class PutParameters
    {
        /// <summary>
        /// Initializes a default instance.
        /// </summary>
        public PutParameters() { }

        /// <summary>
        /// Initializes a copy the other.
        /// </summary>
        /// <param name="other">Instance to copy.</param>
        public PutParameters(PutParameters other) { Retention = other.Retention; RetentionInfos = other.RetentionInfos; UseConsolidate = other.UseConsolidate; }

        /// <summary>
        /// Initializes a copy of Cube Retention Policy given.
        /// </summary>
        /// <param name="retention">Retention parameters to set.</param>
        public PutParameters(RetentionParameters retention) { Retention = retention; }

        /// <summary>
        /// Gets or sets Cube Retention singleton structure representing the manipulation instructions.
        /// </summary>
        public RetentionParameters Retention;

        /// <summary>
        /// Gets or sets lambda-group storage extension container of anchor.
        /// </summary>
        public RetentionInfo[] RetentionInfos;

        /// <summary>
        /// Gets or sets Boolean value that indicates, whether or not to force use of consolidate protocol 
        /// to store association.
        /// </summary>
        public bool UseConsolidate;
    }
}
