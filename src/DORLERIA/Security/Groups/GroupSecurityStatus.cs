/*
 * Plain holder for a group's anchor bytes, quorum data and per-certificate statuses; public
 * fields, no validation.
 */
using Security.P4536.Data;
using System.Collections.Generic;

namespace DORLERIA.Security.Groups
{
    public class GroupSecurityStatus
    {
        public byte[]                                   Anchor;
        public GroupQuorumData                          Quorum;
        public List<GroupCertificateStatus>             Certificates;
    }
}
