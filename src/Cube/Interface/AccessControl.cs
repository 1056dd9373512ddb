namespace Cube.Interface
{
    /// <summary>
    /// Specifies an access control list to set on target object.
    /// </summary>
    /// <example>
    /// <code>
    /// var a = new AccessControl() {
    ///     Owners  = new [] { "[SHA-256]" },
    ///     Writers = new [] { "[SHA-256]", "[SHA-256]" },
    ///     Readers = new [] { "[SHA-256]", "[SHA-256]", "[SHA-256]"},
    /// };
    /// </code>
    /// </example>
    public class AccessControl
    {
        /// <summary>
        /// Gets or sets access modification mode.
        /// </summary>
        public AccessModificationMode Mode;

        /// <summary>
        /// Gets or sets owners of associated primary anchor.
        /// </summary>
        public string[] Owners;

        /// <summary>
        /// Gets or sets writers of associated primary anchor.
        /// </summary>
        public string[] Writers;

        /// <summary>
        /// Gets or sets readers of associated primary anchor.
        /// </summary>
        public string[] Readers;
    }


    /// <summary>
    /// Provides utility methods for handling Cube Attachment Consistency Mode bit masks.
    /// </summary>
    public static class AttachmentConsistencyModeExtensions
    {
        /// <summary>
        /// Returns a value, that indicates whether provided consistency mode masks RelaxMark option.
        /// </summary>
        /// <param name="mode">Consistency mode mask to filter.</param>
        /// <returns>True, if mark is relaxed for this consistency mode.</returns>
        public static bool IsRelaxMark(this AttachmentConsistencyMode mode) => 
            (mode & AttachmentConsistencyMode.RelaxMark) != 0x00000000;
    }
}
