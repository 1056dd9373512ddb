namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// CubeMethod
    ///
    /// <summary>
    /// Represents a value that specifies the command for exchanging
    /// the external storage API and within the cube.
    /// </summary>
    ///
    /// <remarks>
    /// Subscribed, Unsubscribed and Notify are new command that realized
    /// the push type notify .
    /// </remarks>
    ///
    /* --------------------------------------------------------------------- */
    public enum CubeMethod
    {
        /// <summary>
        /// Undefined command
        /// </summary>
        None,

        /// <summary>
        /// Request cube status
        /// </summary>
        STATUS,

        /// <summary>
        /// Get object header
        /// </summary>
        HEAD,

        /// <summary>
        /// Get object of content
        /// </summary>
        GET,

        /// <summary>
        /// Put data object to the cube
        /// </summary>
        PUT,

        /// <summary>
        /// Attach a data object to the cube
        /// </summary>
        ATTACH,

        /// <summary>
        /// Detach a data object from the cube
        /// </summary>
        DETACH,

        /// <summary>
        /// Query attached data object within the cube
        /// </summary>
        QUERY,

        /// <summary>
        /// Retains the data object within the specified cube
        /// </summary>
        RETAIN,

        /// <summary>
        /// Subscribe to notification of the object
        /// </summary>
        SUBSCRIBE,

        /// <summary>
        /// Cancellation of subscription object notification
        /// </summary>
        UNSUBSCRIBE,

        /// <summary>
        /// Notice of object
        /// </summary>
        NOTIFY,

        /// <summary>
        /// Create a mark of specified data object within the cube
        /// </summary>
        MARK,

        /// <summary>
        /// Bulk import object within the cube
        /// </summary>
        IMPORT,

        /// <summary>
        /// Bulk enumerate object keys within the cube
        /// </summary>
        ENUMERATE,

        /// <summary>
        /// Bulk export object within the cube
        /// </summary>
        EXPORT
    }
}
