namespace Cube.Interface.Retention
{
    /// <summary>
    /// Reports start of retention report.
    /// </summary>
    public class SURRetentionStart : SURRetention
    {
        /// <summary>
        /// Start and end records share the SURRetention fields; only the tag and the extra field
        /// tell them apart.
        /// </summary>
        public override int Tag => 19;
        public long Generation;
    }

    /// <summary>
    /// Reports end of retention report.
    /// </summary>
    public class SURRetentionEnd : SURRetention
    {
        public override int Tag => 20;
        public long T1;
    }
}
