/*
 * Wraps a list of AccessControlEntry items, each a user name with a privilege.
 */
using System.Collections.Generic;

using Common;

namespace DRATAVEL.Data
{
    public class AttachmentAccessControl
    {
        public List<AccessControlEntry> Entries;
    }
}
