using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// One policy that retains an item.
    /// </summary>
    public class RetentionStatus
    {
        public string PolicyName;

        public string PolicyOwner;

        public string StorageGroup;

        public PolicyDisposition PolicyDisposition;

        public Cube.Interface.Bulk.RetentionDisposition RetentionDisposition;

        public DateTime StartTime;
    }
}
