namespace Cube.Interface
{
    /// <summary>
    /// Maps extended node storage retention record for extended storage object.
    /// </summary>
    public class RetentionInfo
    {
        /// <summary>
        /// Gets or sets associated policy key.
        /// </summary>
        public byte[] PolicyKey;

        /// <summary>
        /// Gets or sets node storage replication policy class.
        /// </summary>
        public RetentionPolicyClass QR;

        /// <summary>
        /// Gets or sets generation archive handling flag bits.
        /// </summary>
        public long Generation;
    }
}
