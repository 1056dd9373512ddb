using Common;

namespace Cube.Interface.Retention
{
    /// <summary>
    /// Describes a cube retention policy statement.
    /// </summary>
    public class RetentionPolicy : IRetentionPolicy
    {
        /// <summary>
        /// This throws if PolicyKey is null.
        /// </summary>
        public override string ToString() => $"{GetType().Name}({PolicyKey.To7String()})";

        /// <summary>
        /// Gets or sets explicit policy class.
        /// </summary>
        public RetentionPolicyKind Kind { get; set; }

        /// <summary>
        /// Gets or sets cross-anchor correlatable policy key.
        /// </summary>
        public byte[] PolicyKey { get; set; }
    }
}
