using System;

namespace DRATAVEL.Replication.Data
{
    /// <summary>
    /// What a content replication record carries.
    /// </summary>
    [Flags]
    public enum ContentRecordDisposition
    {
        Undefined = 0,
        ContentIncluded = 1
    }
}
