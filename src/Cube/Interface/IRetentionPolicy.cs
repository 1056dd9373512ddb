/*
 * Declares how a retention policy is described and obtained, and the enums for policy class,
 * retention result and retention status.
 */
using Common;

namespace Cube.Interface
{
    /* --------------------------------------------------------------------- */
    ///
    /// IRetentionPolicy
    ///
    /// <summary>
    /// Represents a retention policy.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IRetentionPolicy
    {
        /// <summary>
        /// Kind uses the Retention namespace's RetentionPolicyKind, which CubeInterfaceTypeSet also
        /// lists.
        /// </summary>
        Retention.RetentionPolicyKind Kind { get; }

        byte[] PolicyKey { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IRetentionRequirements
    ///
    /// <summary>
    /// Provides the retention policy requirements.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IRetentionRequirements
    {
        Retention.RetentionPolicy GetPolicy();
    }

    /* --------------------------------------------------------------------- */
    ///
    /// RetentionPolicyClass
    ///
    /// <summary>
    /// Specifies the class of a retention policy.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    [PersistedEnumValues]
    public enum RetentionPolicyClass
    {
        /// <summary>
        /// Several members share values: ItemCategoryStart equals Content (1). Shared values
        /// compare equal, so a switch cannot have separate case labels for them.
        /// </summary>
        None = 0,
        Content = 1,
        Metadata = 2,
        ChainContent = 3,
        Snapshot = 4,
        Pointer = 5,
        Security = 15,
        Attachment = 16,
        ItemCategoryStart = 1,
        /// <summary>
        /// ItemCategoryLimit is 17, one above Attachment (16). The item categories Content through
        /// Attachment therefore lie from ItemCategoryStart up to just below this value.
        /// </summary>
        ItemCategoryLimit = 17,
        StorageContent = 224,
        MasterlistLastRank = 240,
        /// <summary>
        /// Quartary, Ternary and Secondary count down from 255. Master at 256 is one above the
        /// largest value a byte can hold.
        /// </summary>
        Quartary = 253,
        Ternary = 254,
        Secondary = 255,
        Master = 256
    }

    /* --------------------------------------------------------------------- */
    ///
    /// RetentionResultFlags
    ///
    /// <summary>
    /// Specifies the result of a retention operation.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum RetentionResultFlags
    {
        /// <summary>
        /// The nonzero results are distinct powers of two, so they can be combined bitwise, e.g.
        /// PolicyRegistered | RetentionActivated gives 3.
        /// </summary>
        NoEffect = 0,
        PolicyRegistered = 1,
        RetentionActivated = 2,
        RetentionCleared = 4,
        RetentionGeneration = 8
    }

    /* --------------------------------------------------------------------- */
    ///
    /// RetentionStatus
    ///
    /// <summary>
    /// Specifies the retention status of an object.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum RetentionStatus
    {
        /// <summary>
        /// Unknown is 0, so an unset status reads as Unknown rather than as NotRetained.
        /// </summary>
        Unknown = 0,
        NotRetained = 1,
        Retained = 2
    }
}
