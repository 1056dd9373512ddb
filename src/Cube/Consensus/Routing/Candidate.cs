using Cube.Interface.Consensus;

namespace Cube.Consensus.Routing
{
    /// <summary>
    /// Represents a candidate node whose address best matches a target address.
    /// </summary>
    public class Candidate
    {
        /// <summary>
		/// The absolute distance to the point in space.
		/// </summary>
		public readonly Score Score;

		/// <summary>
		/// The angle to the point in space.
		/// </summary>
		public readonly Score Angle;

        /// <summary>
		/// The routing entry.
		/// </summary>
		public readonly IRoutingEntry Entry;

        /// <summary>
        /// Initializes a new instance of the Candidate class with the specified values.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="score"></param>
        /// <param name="angle"></param>
        /// <param name="self"></param>
        public Candidate(IRoutingEntry entry, Score score, Score angle, bool self)
        {
            // The self flag is accepted but not stored, so a candidate does not record whether it
            // is the local node.
            Entry = entry;
            Score = score;
            Angle = angle;
        }
    }
}
