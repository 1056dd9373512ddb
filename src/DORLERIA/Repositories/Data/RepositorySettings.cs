using System;

namespace DORLERIA.Repositories.Data
{
    /// <summary>
    /// Settings pertaining to a repository.  These are captured by the
    /// monitor and stored for subsequent processing. Represents a monitor query result.
    /// </summary>
    public class RepositorySettings
    {
        /// <summary>
        /// The repository location, uri.
        /// </summary>
        public string Location;

        /// <summary>
        /// A storage key that may be required, or null.
        /// </summary>
        public byte[] StorageKey;

        /// <summary>
        /// The search priortity, or zero if ineligible.
        /// </summary>
        public int SearchPriority;

        /// <summary>
        /// Search features of this repository.
        /// </summary>
        public RepositoryFeature SearchFeatures;

        /// <summary>
        /// If false, then this repository is not writable.
        /// </summary>
        public bool CanWrite;

        /// <summary>
        /// The derived or reported owner of the repository or of its contents.
        /// </summary>
        public string TrustedOwner;

        /// <summary>
        /// A display name for the repository.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// The time of the status capture that produced these settings.
        /// </summary>
        public DateTime LastStatus;
    }
}
