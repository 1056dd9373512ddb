namespace Cube.Interface
{
    /* ===================================================================== */
    ///
    /// AttachmentMode Enumerates values and other things
    ///
    /// <summary>
    /// Substitute type of cube attachment
    /// </summary>
    ///
    /* ===================================================================== */
    public enum AttachmentMode
    {
        /// <summary>
        /// Attach
        /// </summary>
        Attach = 0
    }

    /* ===================================================================== */
    ///
    /// AttachmentConsistencyMode Enumerates values and other things
    ///
    /// <summary>
    /// Attach access mode to consistency database
    /// </summary>
    ///
    /* ===================================================================== */
    public enum AttachmentConsistencyMode
    {
        /// <summary>
        /// ミラーを含む通常のインクリメントスイーププロセスを経て、添付が成立する状態
        /// </summary>
        Full = 0,

        /// <summary>
        /// Relaxed mark consistency mode
        /// </summary>
        RelaxMark = 1
    }

    /* ===================================================================== */
    ///
    /// AttachmentDisposition Enumerates values and other things
    ///
    /// <summary>
    /// Attachment state transition information in cube
    /// </summary>
    ///
    /* ===================================================================== */
    public enum AttachmentDisposition
    {
        /// <summary>
        /// no change is caused
        /// </summary>
        NoEffect = 0,

        /// <summary>
        /// adding new attachment(attach)
        /// </summary>
        Insert,

        /// <summary>
        /// remove from attachment(detach)
        /// </summary>
        Delete,

        /// <summary>
        /// Updating an already attachment
        /// </summary>
        Updated,

        /// <summary>
        /// Access conflict for unauthorized destroy
        /// </summary>
        AccessDenied = 5
    }

    /* ===================================================================== */
    ///
    /// AccessModificationMode
    ///
    /// <summary>
    /// Specifies how access control settings are modified.
    /// </summary>
    ///
    /* ===================================================================== */
    public enum AccessModificationMode
    {
        /// <summary>
        /// Default mode (same as Replace)
        /// </summary>
        Default = 0,

        /// <summary>
        /// Replaces the existing settings
        /// </summary>
        Replace = 0,

        /// <summary>
        /// Merges with the existing settings
        /// </summary>
        Merge = 1
    }
}
