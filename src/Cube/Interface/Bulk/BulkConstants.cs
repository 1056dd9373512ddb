namespace Cube.Interface.Bulk
{
    /* --------------------------------------------------------------------- */
    ///
    /// AttachmentBulkFlags
    ///
    /// <summary>
    /// Defines a values that specifies extended options extended option values
    /// for attachment management property in relation to bulk export and import.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum AttachmentBulkFlags
    {
        /// <summary>
        /// None option value in use
        /// </summary>
        None = 0,

        /// <summary>
        /// Option value only for the last interval of a connection session
        /// within a multi-block input and output
        /// </summary>
        EndOfList = 0x0001
    }

    /* --------------------------------------------------------------------- */
    ///
    /// RetentionDisposition
    ///
    /// <summary>
    /// Referent state of retention.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum RetentionDisposition
    {
        /// <summary>
        /// active policy
        /// </summary>
        Active = 19011,

        /// <summary>
        /// Policy history
        /// </summary>
        History = 19012,
    }
}
