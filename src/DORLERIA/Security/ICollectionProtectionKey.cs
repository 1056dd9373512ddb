using System;

namespace DORLERIA.Security
{
    /// <summary>
    /// A key that protects access to a collection.
    /// </summary>
    public interface ICollectionProtectionKey
    {
        /// <summary>
        /// Identifier of this key.
        /// </summary>
        string KeyIdentifier { get; }

        /// <summary>
        /// Algorithm used for protection with this key.
        /// </summary>
        string ProtectionAlgorithm { get; }

        /// <summary>
        /// Time at which this key was published.
        /// </summary>
        DateTime PublicationTime { get; }
    }
}
