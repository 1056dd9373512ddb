using DORLERIA.Security.Data;
using Security.P4536;
using Security.P4536.Data;

namespace DORLERIA.Security
{
    /// <summary>
    /// Status of one member in one group, as returned by the mapper. Disposition tells whether
    /// admission succeeded; IsAvailable tells separately whether the current key can be used yet. A
    /// member can be approved while IsAvailable is still false, so check both before using CPK. CPK
    /// is the current key, and ProtectionKeys also holds earlier keys, which may still be needed
    /// for collections protected before the current key was published.
    /// </summary>
    public interface IGroupMemberStatus
    {
        /// <summary>
        /// Indicates the disposition of a membership application. If
        /// Approved, then the application has succeeded.
        /// </summary>
        GroupMemberDisposition Disposition { get; }

        /// <summary>
        /// URI for this group.
        /// </summary>
        string GroupURI { get; }

        /// <summary>
        /// Indicates whether this CPK is available for the group. CPKs might not be in place to
        /// protect access when there is no match. For example, a collection might be protected by
        /// a CPK, and the user is a member of that group, but is not (yet) authorized to access that
        /// collection. When true, the CPK is ready to use for its intended user.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// User name at the group service. Not to be confused with a sandbox objector name.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Current collection protection key. There may be one or more non-current CPKs that remain in 
        /// the ProtectionKeys property.
        /// </summary>
        ICollectionProtectionKey CPK { get; }

        /// <summary>
        /// Set of one or more collection protection keys, current and non-current.
        /// Includes a time sequence of recent CPKs protecting collections within the same 
        /// <see cref="SharingGroup"/> or groups with a group service with the same URI.
        /// </summary>
        CollectionProtectionKeySet ProtectionKeys { get; }

        /// <summary>
        /// Exposes raw group member certificate data without all of the certificate-specific methods
        /// of <see cref="GroupMemberCertificate"/>.
        /// </summary>
        GroupCertificateData Data { get; }

        /// <summary>
        /// This is for debug only. Should not be exposed.
        /// </summary>
        byte[] EncodedGMC { get; }
    }
}
