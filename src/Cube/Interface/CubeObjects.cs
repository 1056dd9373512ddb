using System;

namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// GetEffects
    ///
    /// <summary>
    /// Defines flags that determine the nature of the attachment portion
    /// contained in the returned object.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum GetEffects
    {
        /// <summary>
        /// Shall operate in default retrieval mode as defined by provider.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Contained attachment shall useful as retention context.
        /// </summary>
        WantRetentions = 0x0001,

        /// <summary>
        /// Contained attachment shall be captured by the recipient context.
        /// </summary>
        WantStorageBindings = 0x0002
    }

    /* --------------------------------------------------------------------- */
    ///
    /// HeadMode
    ///
    /// <summary>
    /// Specifies a value that indicates the hypothesis of the remote
    /// object header query. Two basic premises are cube masterlist or
    /// content.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum HeadMode : int
    {
        /// <summary>
        /// Not defined
        /// </summary>
        None = 0,

        /// <summary>
        /// Cube masterlist is presupposed
        /// </summary>
        Master = 1,

        /// <summary>
        /// Object is assumed
        /// </summary>
        Storage = 2,

        /// <summary>
        /// Both cube database when the object are presupposed
        /// </summary>
        Both = 3
    }
}
