using DORLERIA.Security.Data;
using Security.Context;
using Security.Crypto;
using Security.P4536;
using Security.P4536.Data;

namespace DORLERIA.Security
{
    /// <summary>
    /// <para>Provides information about the on-line
    /// status of a group member.</para>
    /// </summary>

    public interface IGroupMemberStatus
    {
        GroupMemberDisposition Disposition {get;}

        /// <summary>
        /// GroupURI and UserName name the member and group this status applies to, matching the
        /// encoded GMC below.
        /// </summary>
        string GroupURI { get;}

        bool IsAvailable {get;}

        string UserName {get;}

        /// <summary>
        /// CPK exposes a single key, while ProtectionKeys exposes the full key set. Both are
        /// available to callers.
        /// </summary>
        ICollectionProtectionKey CPK {get;}

        CollectionProtectionKeySet ProtectionKeys {get;}

        GroupCertificateData Data {get;}

        /// <summary>
        /// <para>The encoded GMC Certificate object as it applies
        /// to this member and group.</para>
        /// </summary>
        byte[] EncodedGMC {get;}
    }
}
