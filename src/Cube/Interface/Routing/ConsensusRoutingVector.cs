namespace Cube.Interface.Routing
{
    /// <summary>
    /// Maps consensus routing vector.
    /// </summary>
    public class ConsensusRoutingVector
    {
        /// <summary>
        /// Specifies total number of replicated keys in consensus area.
        /// </summary>
        public long NumberOfKeys;

        /// <summary>
        /// Specifies replicated bits-per-key in consensus area.
        /// </summary>
        public int[] BitWeights;
    }
}
