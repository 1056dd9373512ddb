/*
 * Holds the settings of a retention request as public fields, with no logic beyond a copy method.
 */
namespace Cube.Interface
{
    /// <summary>
    /// Defines Cube Storage Extension Rules protocol data unit.
    /// </summary>
    public class RetentionParameters
    {
        public object ToSet;
        public object ToRemove;
        public object AffectedStreams;
        public bool DisableDefaultPolicy;
        public bool RemoveDefaultPolicy;
        public long Generation;
        public RetentionPolicyClass PolicyClass;
        public bool WantRetentions;
        public bool DisableRetention;

        /// <summary>
        /// MemberwiseClone copies shallowly, so the clone's ToSet, ToRemove and AffectedStreams
        /// refer to the same objects as the source.
        /// </summary>
        public RetentionParameters Clone() => (RetentionParameters)MemberwiseClone();
    }
}
