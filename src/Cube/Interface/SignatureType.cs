/*
 * Defines the kinds of attachment signature and the kinds of stored object.
 */
namespace Cube.Interface
{
    /* ===================================================================== */
    ///
    /// SignatureType
    ///
    /// <summary>
    /// Specifies the kind of attachment signature.
    /// </summary>
    ///
    /* ===================================================================== */
    public enum SignatureType
    {
        /// <summary>
        /// The lowercase names none, includekey and moveable hold the values 0 to 2.
        /// </summary>
        none = 0,
        includekey = 1,
        moveable = 2,
        Legacy2846FixedAttachment = 3,
        Legacy2846MovableAttachment = 4,
        DefaultFixedAttachment = 5,
        DefaultMovableAttachment = 6,
        /// <summary>
        /// FixedAttachment and FixedDetachment both equal 3, the same value as
        /// Legacy2846FixedAttachment, so the three names compare equal and cannot be told apart
        /// once stored.
        /// </summary>
        FixedAttachment = 3,
        FixedDetachment = 3
    }

    /* ===================================================================== */
    ///
    /// StorageObjectKind
    ///
    /// <summary>
    /// Specifies the kind of a stored object.
    /// </summary>
    ///
    /* ===================================================================== */
    public enum StorageObjectKind
    {
        Storage = 1,
        Node = 2,
        Submission = 3,
        Policy = 4
    }
}
