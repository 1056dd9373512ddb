/*
 * Keeps a private static array that references five P4536 types: the member disposition enum, the
 * certificate, quorum and status data classes, and the abstract certificate serializer.
 */
using System;

using Common;

using Security.P4536.Data;
using Security.P4536;

namespace Security.Configuration
{
    internal class SECURITY_P4536_ComponentTypeSet
    {
        static readonly Type [] _types = new[] {
                                typeof(GroupMemberDisposition),
                                typeof(GroupCertificateData),
                                typeof(GroupQuorumData),
                                typeof(GroupCertificateStatus),
                                typeof(GroupCertificateSerializerBase),
                            };
    }
}
